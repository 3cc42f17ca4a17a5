/*
 * Reads currency records from the data context through LINQ queries, and writes, validates,
 * checks, converts and rounds them through the business object that the base class holds. Load
 * methods first pass their query through ApplySecurityAndFilters, which applies the load options
 * and, for users who are neither admins nor superusers, hides currencies above the session's group
 * access level; full entity loads then go through ApplyJoins to attach each currency's comment.
 * Writes build or fetch a PSFCI_Currency item, copy the entity onto it, submit it with UpdateData
 * and check the result. Search builds a filter string and reuses LoadHeaders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using Braremex.Data.Common;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    /// <summary>
    /// The generic arguments tie together the entity, the item's field index enumeration and the
    /// business object interface; DataContext, BusinessObject, MelretixNetSession and the
    /// conversion helpers used below are inherited.
    /// </summary>
    public class CurrencyService
        : NetDataItemServiceBase<Currency, PSFCI_Currency.FieldIndices, IPSFBO_Currencies>,
            ICurrencyService
    {
        public CurrencyService(IPSFSession melretixNetSession, IPSFBO_Currencies businessObject,
            IStandardDataContext dataContext) :
                base(melretixNetSession, businessObject, dataContext)
        {
        }

        /// <summary>
        /// The expression body runs on every access, so each logging call creates its logger
        /// through Log.CreateFor.
        /// </summary>
        protected override Log Log => Log.CreateFor<CurrencyService>();

        /// <summary>
        /// Unlike the overload that takes options, this uses view-only options and skips
        /// ValidateFor.
        /// </summary>
        public List<Currency> LoadAll()
        {
            Log.Debug("Loading all currencies...");

            var queryable = DataContext.Currencies.AsQueryable();

            // Security is applied before ApplyJoins materialises the query, so hidden rows are
            // never loaded.
            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var results = ApplyJoins(queryable);

            Log.Debug($"{results.Count} currencies loaded.");

            return results;
        }

        /// <summary>
        /// A null options argument throws, and the options are validated against Currency before
        /// any query is built.
        /// </summary>
        public List<Currency> LoadAll(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<Currency>();

            Log.Debug($"Loading all currencies with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            var queryable = DataContext.Currencies.AsQueryable();

            queryable = ApplySecurityAndFilters(queryable, options);

            var results = ApplyJoins(queryable);

            Log.Debug($"{results.Count} currencies loaded.");

            return results;
        }

        public List<GenericHeader> LoadHeaders()
        {
            return LoadHeaders(LoadOptions.ViewOnly());
        }

        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ValidateFor<Currency>();

            Log.Debug($"Loading currency headers with filter '{options.Filter}', order: '{options.Order}' and security: '{options.SecurityFilter}'");

            var queryable = DataContext.Currencies.AsQueryable();

            queryable = ApplySecurityAndFilters(queryable, options);

            // The projection runs inside the query, so headers carry only Id, Code and Title and
            // need no comment join.
            var results = queryable.Select(x => new GenericHeader {Id = x.Id, Code = x.Code, Title = x.Title})
                .ToList();

            Log.Debug($"{results.Count} currency headers loaded.");

            return results;
        }

        public Currency Load(int id)
        {
            Log.Debug($"Loading currency with id '{id}'...");

            var queryable = DataContext.Currencies.AsQueryable().Where(x => x.Id == id);

            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var results = ApplyJoins(queryable);

            // SingleOrDefault throws if more than one row matches, and gives null when the id is
            // absent or filtered out.
            var currency = results.SingleOrDefault();

            if (currency == null)
            {
                var message = $"The currency with id '{id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Admins and superusers bypass this check; anyone else needs an AccessLevel no higher
            // than the session's GroupAccessLevel, the same rule that ApplySecurityAndFilters
            // uses.
            if (!MelretixNetSession.UserIsInAdminGroup && !MelretixNetSession.IsSuperUser &&
                currency.AccessLevel > MelretixNetSession.GroupAccessLevel)
            {
                var message = $"You do not have permission to access the currency with code '{id}'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"Currency with id '{id}' loaded.");

            return currency;
        }

        public Currency Load(string code)
        {
            // A null, empty or whitespace-only code is rejected before any query runs.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException(nameof(code));
            }

            Log.Debug("Loading currency with code '" + code + "'...");

            var queryable = DataContext.Currencies.AsQueryable().Where(x => x.Code == code);

            queryable = ApplySecurityAndFilters(queryable, LoadOptions.ViewOnly());

            var results = ApplyJoins(queryable);

            var currency = results.SingleOrDefault();

            if (currency == null)
            {
                var message = "The currency with code '" + code + "' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            if (!MelretixNetSession.UserIsInAdminGroup && !MelretixNetSession.IsSuperUser &&
                currency.AccessLevel > MelretixNetSession.GroupAccessLevel)
            {
                var message = "You do not have permission to access the currency with code '" + code + "'.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug("Currency '" + code + "' loaded.");

            return currency;
        }

        public string DefaultCurrencyCode()
        {
            // Takes the first setting whose class and key match; when no row matches, the
            // null-conditional makes the result null.
            return DataContext.DatabaseSettings.AsQueryable().FirstOrDefault(x =>
                x.SettingClass == AppConstants.CurrencySettingClass && x.Key == AppConstants.HomeCurrencySettingKey)?.Value;
        }

        public Currency DefaultCurrency()
        {
            var defaultCode = DefaultCurrencyCode();
            // Unlike Load, this applies no access-level filter and no comment join.
            return DataContext.Currencies.AsQueryable().FirstOrDefault(x => x.Code == defaultCode);
        }

        /// <summary>
        /// Because the method is async, the ArgumentNullException is stored in the returned task
        /// and surfaces when that task is awaited, not at the call.
        /// </summary>
        public async Task<Currency> Add(Currency currency)
        {
            if (currency == null)
            {
                throw new ArgumentNullException(nameof(currency));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Adding new currency");

                var currencyNet = new PSFCI_Currency();

                // A fresh item receives the entity's values, and UpdateData saves it. The item is
                // converted back afterwards, so the returned entity shows the item's state after
                // the save.
                PopulateNetDataItemProperties(currencyNet, currency);

                var result = BusinessObject.UpdateData(currencyNet);

                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Currency>(currencyNet);
            });
        }

        public async Task<Currency> Update(Currency currency)
        {
            if (currency == null)
            {
                throw new ArgumentNullException(nameof(currency));
            }

            return await Task.Run(() =>
            {
                Log.Debug("Updating existing currency");

                // The item is found by the entity's Code, not its Id, so Code must name an
                // existing currency. A null item, or one whose State is not dsOK, is treated as
                // not found.
                var currencyNet = BusinessObject.Currency(currency.Code);

                if (currencyNet == null || currencyNet.State != DataStates.dsOK)
                {
                    var message = "The currency '" + currency.Code + "' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }

                PopulateNetDataItemProperties(currencyNet, currency);

                var result = BusinessObject.UpdateData(currencyNet);

                EnsureBusinessObjectSuccess(result);

                return ConvertFromNetDataItem<Currency>(currencyNet);
            });
        }

        /// <summary>
        /// Unlike Add and Update, deletion runs synchronously on the caller's thread.
        /// </summary>
        public void Delete(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new EmptyArgumentException(nameof(code));
            }

            Log.Debug("Deleting currency");

            var currencyNet = BusinessObject.Currency(code);

            if (currencyNet == null || currencyNet.State != DataStates.dsOK)
            {
                var message = "The currency '" + code + "' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            // Marking the item deleted and then calling UpdateData is what submits the removal.
            currencyNet.MarkDeleted();

            var result = BusinessObject.UpdateData(currencyNet);

            EnsureBusinessObjectSuccess(result);
        }

        /// <summary>
        /// This method changes the caller's request.Filter in place. For example, Filter "A &gt; 1"
        /// with SearchTerm ab"c and CodeOnly false becomes (A &gt; 1) &amp;&amp;
        /// (Code.Contains("ab""c") || Title.Contains("ab""c")).
        /// </summary>
        public List<GenericHeader> Search(SearchRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!string.IsNullOrWhiteSpace(request.Filter) && !string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // The existing filter is wrapped in parentheses so any || inside it cannot bind
                // with the appended clause.
                request.Filter = "(" + request.Filter + ") && ";
            }

            if (!string.IsNullOrWhiteSpace(request.SearchTerm))
            {
                // Each double quote is doubled so the term stays inside the quoted string literal
                // of the filter expression.
                var searchTerm = request.SearchTerm.Replace("\"", "\"\"");

                if (request.CodeOnly)
                {
                    request.Filter += "Code.Contains(\"" + searchTerm + "\")";
                }
                else
                {
                    request.Filter += "(Code.Contains(\"" + searchTerm + "\") || Title.Contains(\"" +
                                      searchTerm + "\"))";
                }
            }

            // With a blank SearchTerm, the filter passes through unchanged. The request is passed
            // as the LoadOptions, so LoadHeaders still validates it and applies security.
            return LoadHeaders(request);
        }

        public async Task<ValidationResult> Validate(Currency currency)
        {
            if (currency == null)
            {
                throw new ArgumentNullException(nameof(currency));
            }

            return await Task.Run(() =>
            {
                // Validation runs on a new item filled only from the entity, and nothing is saved.
                PSFCI_Currency currencyNet = new PSFCI_Currency();

                PopulateNetDataItemProperties(currencyNet, currency);

                var result = BusinessObject.ValidateData(currencyNet);

                return CreateValidationResult(result);
            });
        }

        public IsInUse CheckCurrency(string currencyCode)
        {
            if (string.IsNullOrWhiteSpace(currencyCode))
            {
                throw new EmptyArgumentException(nameof(currencyCode));
            }

            // A blank code throws here; any other code is passed straight to the business object.
            return BusinessObject.CheckCurrency(currencyCode);
        }

        public bool CheckDecimalPlaces(string currencyCode, decimal amount)
        {
            if (string.IsNullOrWhiteSpace(currencyCode))
            {
                throw new EmptyArgumentException(nameof(currencyCode));
            }

            return BusinessObject.CheckDP(currencyCode, amount);
        }

        public int CurrencyDecimalPlaces()
        {
            // The parameterless overloads pass an empty string, not null, as the code.
            return CurrencyDecimalPlaces(string.Empty);
        }

        public int CurrencyDecimalPlaces(string currencyCode)
        {
            // Unlike most methods here, this overload passes the code through without checking for
            // blank values.
            return BusinessObject.CurrencyDP(currencyCode);
        }

        public CurrencyConversionResult FromBase(string currencyCode, decimal amount, DateTime effectiveDate)
        {
            if (string.IsNullOrWhiteSpace(currencyCode))
            {
                throw new EmptyArgumentException(nameof(currencyCode));
            }

            {
                // The business object fills errorAmount through the ref argument, and it is
                // returned alongside the converted value. If the call leaves it unchanged, it
                // stays zero.
                decimal errorAmount = 0m;

                var convertedValue = BusinessObject.FromBase(currencyCode, amount, effectiveDate, ref errorAmount);

                return new CurrencyConversionResult {Value = convertedValue, ErrorAmount = errorAmount};
            }
        }

        public decimal RoundToCurrency(decimal amount)
        {
            return RoundToCurrency(amount, string.Empty);
        }

        public decimal RoundToCurrency(decimal amount, string currencyCode)
        {
            // As with CurrencyDecimalPlaces, the code is passed through without any blank check.
            return BusinessObject.RoundToCurrency(amount, currencyCode);
        }

        public CurrencyConversionResult ToBase(string currencyCode, decimal amount, DateTime effectiveDate)
        {
            if (string.IsNullOrWhiteSpace(currencyCode))
            {
                throw new EmptyArgumentException(nameof(currencyCode));
            }

            {
                decimal errorAmount = 0m;

                // This mirrors FromBase but converts in the opposite direction. The error amount
                // again comes back through the ref argument.
                var convertedValue = BusinessObject.ToBase(currencyCode, amount, effectiveDate, ref errorAmount);

                return new CurrencyConversionResult { Value = convertedValue, ErrorAmount = errorAmount };
            }
        }

        private IQueryable<Currency> ApplySecurityAndFilters(IQueryable<Currency> queryable, LoadOptions loadOptions)
        {
            // Load options are applied first; the access-level restriction is then added on top,
            // so a caller's filter cannot widen it.
            queryable = queryable.ApplyLoadOptions(loadOptions);

            if (MelretixNetSession.UserIsInAdminGroup || MelretixNetSession.IsSuperUser)
            {
                return queryable;
            }

            // Non-privileged users see only currencies whose AccessLevel is at or below their
            // group's level. For example, a group level of 2 hides level-3 currencies.
            queryable = queryable.Where(x => x.AccessLevel <= MelretixNetSession.GroupAccessLevel);

            return queryable;
        }

        private List<Currency> ApplyJoins(IQueryable<Currency> currencies)
        {
            // GroupJoin combined with DefaultIfEmpty acts as a left join, so every currency is
            // kept whether or not it has a comment. A currency with no matching comment row gets
            // null.
            var joined = currencies
                .GroupJoin(DataContext.Comments.AsQueryable(), currency => currency.CommentId, comment => comment.Id,
                    (currency, comments) => new { Currency = currency, Comment = comments.DefaultIfEmpty().FirstOrDefault() })
                .ToList();

            // Comments are assigned after ToList, on the materialised entities. For example, with
            // three currencies of which only one has a comment, all three are returned and two
            // have a null Comment.
            joined.ForEach(x => x.Currency.Comment = x.Comment);

            return joined.Select(x => x.Currency).ToList();
        }
    }
}
