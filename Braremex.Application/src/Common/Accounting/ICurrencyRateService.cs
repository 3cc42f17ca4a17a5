namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of CurrencyRateService.
    /// </summary>
    public interface ICurrencyRateService : IBusinessObjectServiceBase
    {
    }
}
