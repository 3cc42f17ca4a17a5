namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of SalesDocumentAttachmentService.
    /// </summary>
    public interface ISalesDocumentAttachmentService : IAttachmentService
    {
    }
}
