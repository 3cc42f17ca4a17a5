/*
 * Loads, adds and validates currency rates for a currency code. Single-date lookups, additions and
 * validation go through the business object, using a net data item filled from the domain model.
 * Listing all rates for a currency instead queries the data context and filters the rates by the
 * session's access level. Add and Validate do their business-object work inside Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class CurrencyRateService : NetDataItemServiceBase<CurrencyRate, PSFCI_CurrencyRate.FieldIndices, IPSFBO_Currencies>, ICurrencyRateService
    {
        public CurrencyRateService(IPSFSession melretixNetSession, IPSFBO_Currencies businessObject, IStandardDataContext dataContext)
            : base(melretixNetSession, businessObject, dataContext) { }

        protected override Log Log { get; } = Log.CreateFor<CurrencyRateService>();

        public CurrencyRate LoadCurrencyRateForDate(string currencyCode, DateTime date)
        {
            // Null, empty or whitespace-only codes are rejected before any lookup is made.
            if (String.IsNullOrWhiteSpace(currencyCode))
                throw new EmptyArgumentException(nameof(currencyCode));

            Log.Debug($"Loading currency rate with code '{currencyCode}' for date '{date}'");
            // The business object picks the rate for the code and date, and the resulting item is
            // converted to the domain type.
            var netDataItem = BusinessObject.Rate(currencyCode, date);
            return ConvertFromNetDataItem<CurrencyRate>(netDataItem);
        }
        public List<CurrencyRate> LoadAll(string currencyCode)
        {
            if (String.IsNullOrWhiteSpace(currencyCode))
                throw new EmptyArgumentException(nameof(currencyCode));

            Log.Debug("Loading currency rates for currency with code '" + currencyCode + "'...");
            // The currency-code filter is part of the query, so only this currency's rates go on
            // to the currency join and access filtering in ApplyJoins.
            var rates = DataContext.CurrencyRates.AsQueryable()
                .Where(x => x.CurrencyCode == currencyCode).ApplyLoadOptions(LoadOptions.ViewOnly());

            var result = ApplyJoins(rates);

            Log.Debug($"{result.Count} currency rates loaded for currency with code '{currencyCode}'.");
            return result;
        }
        public async Task<CurrencyRate> Add(CurrencyRate currencyRate)
        {
            if (currencyRate == null) throw new ArgumentNullException(nameof(currencyRate));

            return await Task.Run(() =>
            {
                Log.Debug("Adding new currency rate");
                var netDataItem = new PSFCI_CurrencyRate();

                PopulateNetDataItemProperties(netDataItem, currencyRate);

                // The returned rate is converted from the same item passed to UpdateData, not from
                // the caller's model.
                var errorCode = BusinessObject.UpdateData(netDataItem);

                EnsureBusinessObjectSuccess(errorCode);

                return ConvertFromNetDataItem<CurrencyRate>(netDataItem);
            });
        }
        public async Task<ValidationResult> Validate(CurrencyRate currencyRate)
        {
            if (currencyRate == null) throw new ArgumentNullException(nameof(currencyRate));

            return await Task.Run(() =>
            {
                var netDataItem = new PSFCI_CurrencyRate();

                PopulateNetDataItemProperties(netDataItem, currencyRate);

                // Only validates. The error code is turned into a ValidationResult for the caller
                // rather than passed to EnsureBusinessObjectSuccess.
                var errorCode = BusinessObject.ValidateData(netDataItem);

                return CreateValidationResult(errorCode);
            });
        }

        private List<CurrencyRate> ApplyJoins(IQueryable<CurrencyRate> rates)
        {
            // Group join keeps each rate even when no currency has a matching code; FirstOrDefault
            // then gives a null Currency.
            var join = from rate in rates
                       join currency in DataContext.Currencies.AsQueryable() on rate.CurrencyCode equals currency.Code
                       into matchingCurrencies
                       select new { Rate = rate, Currency = matchingCurrencies.FirstOrDefault() };

            // Admin-group members and super users get every joined rate with no access-level
            // check.
            if (MelretixNetSession.UserIsInAdminGroup || MelretixNetSession.IsSuperUser)
                return join.Select(x => x.Rate).ToList();

            // Other users keep only rates whose currency access level is at most their group's.
            // For example, group level 3 keeps currency levels up to 3 and drops level 4.
            return join.Where(x => x.Currency.AccessLevel <= MelretixNetSession.GroupAccessLevel)
                .Select(x => x.Rate).ToList();
        }
    }
}
