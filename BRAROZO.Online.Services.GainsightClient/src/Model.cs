/*
 * Numeric model codes; AccountIdentity turns a stored code into its member name.
 */
namespace BRAROZO.Online.Services.GainsightClient
{
    public enum Model
    {
        MultiEntity = 1,
        SingleEntity = 2,
        CharityModel = 3,
        MELRETIXCoA = 4,
        DFECoA = 5,
        SchoolEdition = 6,
        SingleAcademyEdition = 7
    }
}
