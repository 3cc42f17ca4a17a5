namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of NominalAttachmentService.
    /// </summary>
    public interface INominalAttachmentService : IAttachmentService
    {
    }
}
