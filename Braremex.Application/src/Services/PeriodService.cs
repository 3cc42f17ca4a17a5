/*
 * Manages accounting periods using two sources: reads are LINQ queries over DataContext.Periods,
 * while writes, validation, and checks, comparisons and date tests go through the session's
 * IPSFBO_Periods business object. Every query method passes through ApplySecurityAndFilters, which
 * restricts results to the active company and, for users who are neither in the admin group nor
 * superusers, to periods at or below their group access level. Options-based loads first narrow by
 * PeriodLoadMode in ApplyLoadMode. Writes populate a PSFCI_Period item from the Period, submit it
 * with UpdateData, check the result and return a Period converted back from that item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using MELRETIXNetObjects;
using NetDataItem = MELRETIXNetObjects.PSFCI_Period;
using IBusinessObject = MELRETIXNetObjects.IPSFBO_Periods;
using PeriodFields = MELRETIXNetObjects.PSFCI_Period.FieldIndices;



namespace Braremex.Application.Services
{
    public class PeriodService : NetDataItemServiceBase<Period, PeriodFields, IBusinessObject>, IPeriodService
    {
        public PeriodService(IPSFSession melretixNetSession, IBusinessObject businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext)
        {
        }

        protected override Braremex.Common.Log Log => Braremex.Common.Log.CreateFor<PeriodService>();

        public List<Period> LoadAll()
        {
            Log.Debug("Loading all periods...");
            var query = DataContext.Periods.AsQueryable();
            // There is no ApplyLoadMode step here, so every period passing the company and access
            // filters is returned, shaped by LoadOptions.ViewOnly().
            query = ApplySecurityAndFilters(query, LoadOptions.ViewOnly());
            var periods = query.ToList();
            Log.Debug($"{periods.Count} periods loaded.");
            return periods;
        }

        public List<Period> LoadAll(PeriodLoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<Period>();
            Log.Debug($"Loading all periods with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");
            var query = DataContext.Periods.AsQueryable();
            // Mode filtering is composed before security and load options, so any filtering or
            // ordering from the options applies to the already-narrowed set.
            query = ApplyLoadMode(query, options);
            query = ApplySecurityAndFilters(query, options);
            var periods = query.ToList();
            Log.Debug($"{periods.Count} periods loaded.");
            return periods;
        }

        public List<PeriodHeader> LoadHeaders()
        {
            // SkipSecurity is only handed on to ApplyLoadOptions; the company and access-level
            // restrictions inside ApplySecurityAndFilters still apply.
            return LoadHeaders(new PeriodLoadOptions
            {
                SecurityFilter = SecurityFilters.SkipSecurity
            });
        }
        public List<PeriodHeader> LoadHeaders(PeriodLoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<Period>();
            Log.Debug($"Loading period headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");
            var query = DataContext.Periods.AsQueryable();
            query = ApplyLoadMode(query, options);
            query = ApplySecurityAndFilters(query, options);
            // The projection is part of the query, composed before ToList, so only Id, YearCode,
            // Code and Title are carried into each header.
            var headers = query
               .Select(x => new PeriodHeader
                {
                    Id = x.Id,
                    YearCode = x.YearCode,
                    Code = x.Code,
                    Title = x.Title,
                })
               .ToList();
            Log.Debug($"{headers.Count} period headers loaded.");
            return headers;
        }

        public Period Load(string yearCode, string periodCode)
        {
            if (string.IsNullOrWhiteSpace(yearCode))
            {
                throw new EmptyArgumentException(nameof(yearCode));
            }

            if (string.IsNullOrWhiteSpace(periodCode))
            {
                throw new EmptyArgumentException(nameof(periodCode));
            }

            Log.Debug($"Loading period with year code '{yearCode}' and period code '{periodCode}'");
            var query = DataContext.Periods.AsQueryable();
            query = ApplySecurityAndFilters(query, LoadOptions.ViewOnly());
            // SingleOrDefault yields null when nothing matches and throws if several periods share
            // the same year and period codes after filtering.
            var selectedPeriod =
                query.SingleOrDefault(
                    x =>
                        x.YearCode == yearCode &&
                        x.Code == periodCode);

            if (selectedPeriod == null)
            {
                var msg = $"A period with year code '{yearCode}' and period code '{periodCode}' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            // Admins and superusers bypass this check. For others, a period whose AccessLevel is
            // greater than GroupAccessLevel is rejected: level 5 against a group level of 3
            // throws, while level 3 passes.
            if (!MelretixNetSession.UserIsInAdminGroup && !MelretixNetSession.IsSuperUser && selectedPeriod.AccessLevel > MelretixNetSession.GroupAccessLevel)
            {
                var msg = $"You do not have permission to access the period with year code '{yearCode}' and period code '{periodCode}'.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            return selectedPeriod;
        }

        /// <summary>
        /// Unlike the code-based overload, id is not validated; any id that matches nothing ends in
        /// the not-found exception.
        /// </summary>
        public Period Load(int id)
        {
            Log.Debug($"Loading period with ID '{id}'...");
            var query = DataContext.Periods.AsQueryable();
            query = ApplySecurityAndFilters(query, LoadOptions.ViewOnly());
            var selectedPeriod =
               query.SingleOrDefault(x => x.Id == id);

            if (selectedPeriod == null)
            {
                var msg = $"A period with ID '{id}' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            if (!MelretixNetSession.UserIsInAdminGroup && !MelretixNetSession.IsSuperUser && selectedPeriod.AccessLevel > MelretixNetSession.GroupAccessLevel)
            {
                var msg = $"You do not have permission to access the period with ID '{id}'.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            return selectedPeriod;
        }

        public async Task<Period> Add(Period period)
        {
            if (period == null)
            {
                throw new ArgumentNullException(nameof(period));
            }

            // The business object calls return their results synchronously, so they run on a
            // thread-pool task and the awaiting caller is not blocked.
            return await Task.Run(() =>
             {
                 Log.Debug("Adding new period");
                 // A fresh item is populated from period, so Add creates a new record rather than
                 // looking one up. The returned Period is converted from the item after
                 // UpdateData, not taken from the input object.
                 var periodItem = new NetDataItem();
                 PopulateNetDataItemProperties(periodItem, period);
                 var result = BusinessObject.UpdateData(periodItem);
                 EnsureBusinessObjectSuccess(result);
                 return ConvertFromNetDataItem<Period>(periodItem);
             });
        }

        public async Task<Period> Update(Period period)
        {
            if (period == null)
            {
                throw new ArgumentNullException(nameof(period));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing period");
                // The stored record is found by period.YearCode and period.Code, not by Id.
                var currentPeriod = BusinessObject.Period(period.YearCode, period.Code);

                // A missing item, or one whose State is anything but dsUnchanged, is treated as
                // not found.
                if (currentPeriod == null || currentPeriod.State != DataStates.dsUnchanged)
                {
                    var msg = $"The period '{period.YearCode}.{period.Code}' could not be found.";
                    Log.Debug(msg);
                    throw new FrameworkException(msg);
                }

                // Fields from period overwrite the loaded item before it is passed to UpdateData.
                PopulateNetDataItemProperties(currentPeriod, period);
                var result = BusinessObject.UpdateData(currentPeriod);
                EnsureBusinessObjectSuccess(result);
                return ConvertFromNetDataItem<Period>(currentPeriod);
            });
        }

        public void Delete(int id)
        {
            Log.Debug($"Deleting period with id '{id}'");
            var period = BusinessObject.Period(id);

            // Same existence rule as Update: only an item in the dsUnchanged state counts as
            // found.
            if (period.State != DataStates.dsUnchanged)
            {
                var msg = $"The period with id '{id}' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            // Deletion is a state change on the item: MarkDeleted flags it and UpdateData applies
            // it, with the result checked like any other write.
            period.MarkDeleted();
            var result = BusinessObject.UpdateData(period);
            EnsureBusinessObjectSuccess(result);
        }

        public void Delete(string yearCode, string periodCode)
        {
            if (string.IsNullOrWhiteSpace(yearCode))
            {
                throw new EmptyArgumentException(nameof(yearCode));
            }

            if (string.IsNullOrWhiteSpace(periodCode))
            {
                throw new EmptyArgumentException(nameof(periodCode));
            }

            Log.Debug($"Deleting period '{yearCode}.{periodCode}'");
            var period = BusinessObject.Period(yearCode, periodCode);

            if (period.State != DataStates.dsUnchanged)
            {
                var msg = $"The period '{yearCode}.{periodCode}' could not be found.";
                Log.Debug(msg);
                throw new FrameworkException(msg);
            }

            period.MarkDeleted();
            var result = BusinessObject.UpdateData(period);
            EnsureBusinessObjectSuccess(result);
        }

        public List<PeriodHeader> Search(PeriodLoadOptions request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // When both a filter and a search term are present, the existing filter is wrapped in
            // parentheses and joined with &&, so the search cannot widen it. For example, Filter
            // "AccessLevel > 2" becomes "(AccessLevel > 2) && " before the search clause is
            // appended.
            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // The combined expression is written back to request.Filter, so the caller's
                // options object carries it afterwards.
                request.Filter = "(" + request.Filter + ") && ";
            }

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Each double quote in the term is doubled before the term is placed inside the
                // quoted literals below, so a"b becomes a""b.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                {
                    request.Filter += $"Code.Contains(\"{searchTerm}\")";
                }
                else
                {
                    // Searches the year and period joined by a dot as well as each field alone, so
                    // a term such as Y1.P3 matches year Y1 with period P3 even though neither
                    // field contains it.
                    request.Filter += $"(string.Concat(YearCode, \".\", Code).Contains(\"{searchTerm}\") || YearCode.Contains(\"{searchTerm}\") || Code.Contains(\"{searchTerm}\") || Title.Contains(\"{searchTerm}\"))";
                }
            }

            // With no search term, the request's filter is passed through unchanged.
            return LoadHeaders(request);
        }

        public async Task<ValidationResult> Validate(Period period)
        {
            if (period == null)
            {
                throw new ArgumentNullException(nameof(period));
            }

            return await Task.Run(() =>
              {
                  // Builds a new item as Add does, but calls ValidateData instead of UpdateData
                  // and turns the result into a ValidationResult.
                  var periodItem = new MELRETIXNetObjects.PSFCI_Period();
                  PopulateNetDataItemProperties(periodItem, period);
                  var result = BusinessObject.ValidateData(periodItem);
                  return CreateValidationResult(result);
              });
        }

        public PeriodTypes CheckPeriod(string yearCode)
        {
            // Passes an empty period code; only the year code is required by the full overload.
            return CheckPeriod(yearCode, string.Empty);
        }

        public PeriodTypes CheckPeriod(string yearCode, string periodCode)
        {
            // User restrictions are off unless the three-argument overload is called with true.
            return CheckPeriod(yearCode, periodCode, false);
        }

        public PeriodTypes CheckPeriod(string yearCode, string periodCode, bool applyUserRestrictions)
        {
            if (string.IsNullOrWhiteSpace(yearCode))
            {
                throw new EmptyArgumentException(nameof(yearCode));
            }

            Log.Debug($"Checking period: {yearCode}/{periodCode}. Restrictions applied:{applyUserRestrictions}");
            return BusinessObject.CheckPeriod(yearCode, periodCode, applyUserRestrictions);
        }

        /// <summary>
        /// All four codes are required; the comparison itself is done by the business object.
        /// </summary>
        public ComparisonResult Compare(string yearCode1, string periodCode1, string yearCode2, string periodCode2)
        {
            if (string.IsNullOrWhiteSpace(yearCode1))
            {
                throw new EmptyArgumentException(nameof(yearCode1));
            }

            if (string.IsNullOrWhiteSpace(periodCode1))
            {
                throw new EmptyArgumentException(nameof(periodCode1));
            }

            if (string.IsNullOrWhiteSpace(yearCode2))
            {
                throw new EmptyArgumentException(nameof(yearCode2));
            }

            if (string.IsNullOrWhiteSpace(periodCode2))
            {
                throw new EmptyArgumentException(nameof(periodCode2));
            }

            return BusinessObject.Compare(yearCode1, periodCode1, yearCode2, periodCode2);
        }

        public bool DateInPeriod(string yearCode, string periodCode, DateTime date)
        {
            // Both allowance flags default to false.
            return DateInPeriod(yearCode, periodCode, date, false, false);
        }

        public bool DateInPeriod(string yearCode, string periodCode, DateTime date, bool allowBeforePeriodStart, bool allowAfterPeriodEnd)
        {
            if (string.IsNullOrWhiteSpace(yearCode))
            {
                throw new EmptyArgumentException(nameof(yearCode));
            }

            if (string.IsNullOrWhiteSpace(periodCode))
            {
                throw new EmptyArgumentException(nameof(periodCode));
            }

            return BusinessObject.DateInPeriod(yearCode, periodCode, date, allowBeforePeriodStart, allowAfterPeriodEnd);
        }

        public Period LatestPeriod(DateTime date)
        {
            return LatestPeriod(date, false);
        }

        public Period LatestPeriod(DateTime date, bool applyUserRestriction)
        {
            Log.Debug($"Loading latest period for date '{date.ToShortDateString()}'");
            // A null result from the business object is turned into an exception instead of being
            // converted.
            var period = BusinessObject.LatestPeriod(date, applyUserRestriction);

            if (period == null)
            {
                throw new FrameworkException("Unable to locate the latest period");
            }

            return ConvertFromNetDataItem<Period>(period);
        }

        public bool IsPeriodActive(string yearCode)
        {
            // An empty period code is passed, so only the year code is checked for emptiness.
            return IsPeriodActive(yearCode, string.Empty);
        }

        public bool IsPeriodActive(string yearCode, string periodCode)
        {
            if (string.IsNullOrWhiteSpace(yearCode))
            {
                throw new EmptyArgumentException(nameof(yearCode));
            }

            return BusinessObject.PeriodIsActive(yearCode, periodCode);
        }

        public string PeriodSecurityFilter()
        {
            return BusinessObject.PeriodSecFilter();
        }

        public Period RegisterPeriod()
        {
            return RegisterPeriod(false);
        }

        /// <summary>
        /// forceToExist is passed straight to the business object's RegisterPeriod; the
        /// parameterless overload supplies false.
        /// </summary>
        public Period RegisterPeriod(bool forceToExist)
        {
            var period = BusinessObject.RegisterPeriod(forceToExist);
            return ConvertFromNetDataItem<Period>(period);
        }

        public Period TodaysPeriod()
        {
            return TodaysPeriod(false);
        }

        public Period TodaysPeriod(bool applyUserRestriction)
        {
            var period = BusinessObject.TodaysPeriod(applyUserRestriction);
            return ConvertFromNetDataItem<Period>(period);
        }

        private IQueryable<Period> ApplySecurityAndFilters(IQueryable<Period> queryable, LoadOptions loadOptions)
        {
            // Periods with a null or empty CompanyCode pass for every company; any other code must
            // equal the session's ActiveCompany.
            queryable = queryable.Where(x => string.IsNullOrEmpty(x.CompanyCode) || x.CompanyCode == MelretixNetSession.ActiveCompany);

            // Admin-group users and superusers see every access level. Others see only levels up
            // to GroupAccessLevel, so a group level of 3 keeps levels 3 and below.
            if (!MelretixNetSession.UserIsInAdminGroup && !MelretixNetSession.IsSuperUser)
            {
                queryable = queryable.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel);
            }

            // Load options are applied last, after the company and access filters.
            queryable = queryable.ApplyLoadOptions(loadOptions);
            return queryable;
        }

        private IQueryable<Period> ApplyLoadMode(IQueryable<Period> queryable, PeriodLoadOptions options)
        {
            switch (options.Mode)
            {
                case PeriodLoadMode.All:
                    return queryable;
                case PeriodLoadMode.PostingOnly:
                    {
                        // TodaysPeriod is called before the query runs, and its codes are captured
                        // in the predicate.
                        var currentPeriod = TodaysPeriod();
                        // Keeps periods whose end is at or before now, plus today's period even
                        // though its end is still ahead.
                        return queryable.Where(x => x.PeriodEnd <= DateTime.Now || (x.Code == currentPeriod.Code && x.YearCode == currentPeriod.YearCode));
                    }
                case PeriodLoadMode.CurrentAndFuture:
                    {
                        // Keeps periods ending at or after now, which includes the current period.
                        return queryable.Where(x => x.PeriodEnd >= DateTime.Now);
                    }
                case PeriodLoadMode.CurrentOnly:
                {
                    // Picks only the period that contains today.
                    var currentPeriod = TodaysPeriod();
                    return queryable.Where(x => x.Code == currentPeriod.Code && x.YearCode == currentPeriod.YearCode);
                }
                // Unrecognised modes fall back to no narrowing, the same as All.
                default:
                    return queryable;
            }
        }
    }
}
