/*
 * Contract that supplies the product context and the account attributes through two separate
 * loaders.
 */
using BRAROZO.Online.Services.GainsightClient.Models;

namespace BRAROZO.Online.Services.GainsightClient.Interfaces
{
    public interface ITrackingService
    {
        GlobalContext LoadGlobalContext();
        AccountIdentity LoadAccountAttributes();
    }
}
