namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of CurrencyService.
    /// </summary>
    public interface ICurrencyService : IBusinessObjectServiceBase
    {
    }
}
