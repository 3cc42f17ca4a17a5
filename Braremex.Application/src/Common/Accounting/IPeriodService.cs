using System;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of PeriodService: reads go through the data context with company and access-level
    /// filters applied, while writes and period checks go through the business object.
    /// </summary>
    public interface IPeriodService : IBusinessObjectServiceBase
    {
        Period TodaysPeriod();
        Period TodaysPeriod(bool applyUserRestriction);
        Period Load(string yearCode, string periodCode);
        Period Load(int id);
        Period LatestPeriod(DateTime date);
        Period LatestPeriod(DateTime date, bool applyUserRestriction);
        PeriodTypes CheckPeriod(string yearCode);
        PeriodTypes CheckPeriod(string yearCode, string periodCode);
        PeriodTypes CheckPeriod(string yearCode, string periodCode, bool applyUserRestrictions);
        Period RegisterPeriod();
        Period RegisterPeriod(bool forceToExist);
    }
}
