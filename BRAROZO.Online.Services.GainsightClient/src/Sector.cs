/*
 * Numeric sector codes; AccountIdentity maps a stored code to its name.
 */
namespace BRAROZO.Online.Services.GainsightClient
{
    public enum Sector
    {
        CommercialAndCharity = 1,
        Education = 2
    }
}
