/*
 * Declares loading the purchase settings; the service is not disposable.
 */
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface ILegacySettingsService
    {
        PurchaseSettings Load();
    }
}
