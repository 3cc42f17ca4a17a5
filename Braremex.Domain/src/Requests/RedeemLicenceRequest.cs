/*
 * Carries the licence key to redeem.
 */
namespace Braremex.Domain.Requests
{
    public class RedeemLicenceRequest
    {
        public string LicenceKey { get; set; }
    }
}
