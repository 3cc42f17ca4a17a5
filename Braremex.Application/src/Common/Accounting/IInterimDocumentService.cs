namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of InterimDocumentService.
    /// </summary>
    public interface IInterimDocumentService : IBusinessObjectServiceBase
    {
    }
}
