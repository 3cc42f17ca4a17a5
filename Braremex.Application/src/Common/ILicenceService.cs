using System.Collections.Generic;
using Braremex.Domain.Licencing;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of LicenceService: keeps decrypted module licences in memory, loaded from the
    /// "Licences" registry key when the service is built.
    /// </summary>
    public interface ILicenceService
    {
        List<ModuleLicence> RedeemLicence(RedeemLicenceRequest request);
        List<ModuleLicence> Licences();
        void UpdateNamedUsers(UpdateNamedUsersRequest request, Domain.Session session);
        bool IsNamedUserForModule(string userName, string moduleName);
    }
}
