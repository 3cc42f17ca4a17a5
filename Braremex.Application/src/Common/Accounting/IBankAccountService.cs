namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of BankAccountService.
    /// </summary>
    public interface IBankAccountService : IBusinessObjectServiceBase
    {
    }
}
