/*
 * Reads and writes numeric and string parameters through the session's IPSFBO_Params business
 * object, logging each call at debug level. Overloads that take NumericParameter or
 * StringParameter objects unpack their Key, Database, Value or Adjustment and forward to the
 * overloads that take a key and a database name. Only those keyed overloads call the business
 * object. A null database becomes an empty string before the call, and overloads without a
 * database pass an empty string directly, so both reach the business object the same way.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Common;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class ParameterService : BusinessObjectServiceBase<IPSFBO_Params>, IParameterService
    {
        public ParameterService(IPSFSession melretixNetSession, IPSFBO_Params businessObject)
            : base(melretixNetSession, businessObject)
        {
        }

        /// <summary>
        /// Expression-bodied, so Log.CreateFor runs on every access rather than once per instance.
        /// </summary>
        protected override Log Log => Log.CreateFor<ParameterService>();

        /// <summary>
        /// Only Key and Database are used; any Value or Adjustment on the argument is ignored for a
        /// read.
        /// </summary>
        public int GetNumericParameter(NumericParameter parameter)
        {
            return GetNumericParameter(parameter.Key, parameter.Database);
        }

        public int GetNumericParameter(NumericParameters parameter, string database)
        {
            Log.Debug($"Getting value of numeric parameter: {parameter}");
            // The null-to-empty coalesce means callers passing null and callers using the
            // database-less overloads get the same lookup.
            var value = BusinessObject.GetNumericParam(parameter, database ?? string.Empty);
            Log.Debug($"Parameter value: {value}");
            return value;
        }

        public string GetStringParameter(StringParameter parameter)
        {
            return GetStringParameter(parameter.Key, parameter.Database);
        }

        public string GetStringParameter(StringParameters parameter, string database)
        {
            Log.Debug($"Getting value of string parameter: {parameter}");
            var value = BusinessObject.GetStringParam(parameter, database ?? string.Empty);
            Log.Debug($"Parameter value: {value}");
            return value;
        }

        public void AdjustNumericParameter(NumericParameters parameter, int adjustment)
        {
            AdjustNumericParameter(parameter, adjustment, string.Empty);
        }

        public void AdjustNumericParameter(NumericParameters parameter, int adjustment, string database)
        {
            Log.Debug($"Adjusting numeric patameter: {parameter} by {adjustment}");
            // Passes adjustment to IncrementNumericParam, unlike SetNumericParameter, which passes
            // an absolute value to SetNumericParam.
            BusinessObject.IncrementNumericParam(parameter, adjustment, database ?? string.Empty);
        }

        public void SetNumericParameter(NumericParameters parameter, int value)
        {
            SetNumericParameter(parameter, value, string.Empty);
        }

        public void SetNumericParameter(NumericParameters parameter, int value, string database)
        {
            Log.Debug($"Setting numeric patameter: {parameter} to {value}");
            BusinessObject.SetNumericParam(parameter, value, database ?? string.Empty);
        }

        public void SetStringParameter(StringParameters parameter, string value)
        {
            SetStringParameter(parameter, value, string.Empty);
        }

        public void SetStringParameter(StringParameters parameter, string value, string database)
        {
            Log.Debug($"Setting string patameter: {parameter} to {value}");
            BusinessObject.SetStringParam(parameter, value, database ?? string.Empty);
        }

        /// <summary>
        /// Uses the argument's Adjustment field; its Value field is used only by
        /// SetNumericParameter.
        /// </summary>
        public void AdjustNumericParameter(NumericParameter parameter)
        {
            AdjustNumericParameter(parameter.Key, parameter.Adjustment, parameter.Database);
        }

        public void SetNumericParameter(NumericParameter parameter)
        {
            SetNumericParameter(parameter.Key, parameter.Value, parameter.Database);
        }

        public void SetStringParameter(StringParameter parameter)
        {
            SetStringParameter(parameter.Key, parameter.Value, parameter.Database);
        }
    }
}
