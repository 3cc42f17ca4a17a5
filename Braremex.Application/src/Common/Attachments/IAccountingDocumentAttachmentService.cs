namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of AccountingDocumentAttachmentService: handles attachments whose parent is an
    /// accounting document; it owns the document service and disposes it.
    /// </summary>
    public interface IAccountingDocumentAttachmentService : IAttachmentService
    {
        void EnsureCanViewParent(int id);
    }
}
