namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of StockTypeAttachmentService.
    /// </summary>
    public interface IStockTypeAttachmentService : IAttachmentService
    {
    }
}
