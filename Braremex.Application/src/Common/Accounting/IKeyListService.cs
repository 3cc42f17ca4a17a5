namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of KeyListService: service for key lists themselves.
    /// </summary>
    public interface IKeyListService : IBusinessObjectServiceBase
    {
    }
}
