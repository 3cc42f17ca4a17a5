namespace Braremex.Application.Common.Attachments
{
    /// <summary>
    /// Contract of BudgetAttachmentService.
    /// </summary>
    public interface IBudgetAttachmentService : IAttachmentService
    {
    }
}
