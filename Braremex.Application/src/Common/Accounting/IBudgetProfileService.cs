namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of BudgetProfileService: service for Budget Profiles.
    /// </summary>
    public interface IBudgetProfileService : IBusinessObjectServiceBase
    {
    }
}
