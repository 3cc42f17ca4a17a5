/*
 * Choice between Description and Stock, held per user in PurchaseUserSettings.FocusField.
 */
namespace Braremex.Module.Purchasing.Domain
{
    public enum EditorFocusModes
    {
        Description,
        Stock
    }
}
