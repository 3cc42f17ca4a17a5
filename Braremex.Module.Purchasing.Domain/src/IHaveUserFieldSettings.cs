/*
 * Lets the requisition, order, goods received and invoice settings sections expose their
 * document-level and detail-level user field settings through one shape.
 */
namespace Braremex.Module.Purchasing.Domain
{
    public interface IHaveUserFieldSettings
    {
        UserFieldSettings Document { get; set; }

        UserFieldSettings Details { get; set; }
    }
}
