namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of AccountAttachmentService: handles attachments whose parent is an account; it owns
    /// the account service and disposes it.
    /// </summary>
    public interface IAccountAttachmentService : IAttachmentService
    {
    }
}
