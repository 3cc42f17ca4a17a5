namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of PurchasingDocumentAttachmentService.
    /// </summary>
    public interface IPurchasingDocumentAttachmentService : IAttachmentService
    {
    }
}
