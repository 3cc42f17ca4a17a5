/*
 * Exposes tax code lookups from the IPSFBO_Taxes business object. Codes maps the rows of the first
 * table in the returned DataSet to TaxCode objects. The remaining methods pass their calls
 * straight through, after rejecting a blank tax code.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Domain.Accounting;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class TaxCodeService : BusinessObjectServiceBase<IPSFBO_Taxes>, ITaxCodeService
    {
        public TaxCodeService(IPSFSession melretixNetSession, IPSFBO_Taxes businessObject)
            : base(melretixNetSession, businessObject)
        {
        }

        protected override Log Log => Log.CreateFor<LedgerService>();

        public List<TaxCode> Codes()
        {
            Log.Debug("Loading tax codes");

            var ds = BusinessObject.Codes();

            // A DataSet with no tables is treated as a failure. A first table with no rows gives
            // an empty list instead.
            if (ds.Tables.Count == 0)
            {
                throw new FrameworkException("Failed to load tax codes");
            }

            // Field<decimal> throws if a RATE value is DBNull, because decimal is not nullable.
            // The string columns come back as null in that case.
            return ds.Tables[0].ToList(row => new TaxCode
            {
                Code = row.Field<string>("CODE"),
                Title = row.Field<string>("TITLE"),
                Rate = row.Field<decimal>("RATE")
            });
        }

        public string DefaultCode()
        {
            Log.Debug("Retrieving default tax code");

            return BusinessObject.DefaultCode();
        }

        public string Name(string taxCode)
        {
            // Null, empty and whitespace-only codes are rejected before the business object is
            // called.
            if (string.IsNullOrWhiteSpace(taxCode))
            {
                throw new EmptyArgumentException(nameof(taxCode));
            }

            Log.Debug($"Retrieving name for tax code: {taxCode}");

            return BusinessObject.Name(taxCode);
        }

        public decimal Rate(string taxCode)
        {
            if (string.IsNullOrWhiteSpace(taxCode))
            {
                throw new EmptyArgumentException(nameof(taxCode));
            }

            Log.Debug($"Retrieving name for tax code: {taxCode}");

            return BusinessObject.Rate(taxCode);
        }
    }
}
