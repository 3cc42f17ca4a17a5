/*
 * Reads and writes numeric and string parameters. Most operations have two forms: one takes a
 * NumericParameter or StringParameter object, and the other takes a NumericParameters or
 * StringParameters identifier, with a further overload that also names a database. A numeric
 * parameter can be set to a value outright or adjusted by an amount.
 */
using Braremex.Domain;
using Braremex.Domain.Common;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of ParameterService: thin wrapper over the parameter business object that logs each
    /// read and write and passes the database name through.
    /// </summary>
    public interface IParameterService : IBusinessObjectServiceBase
    {
        int GetNumericParameter(NumericParameter parameter);
        int GetNumericParameter(NumericParameters parameter, string database);
        string GetStringParameter(StringParameter parameter);
        string GetStringParameter(StringParameters parameter, string database);
        void AdjustNumericParameter(NumericParameters parameter, int adjustment);
        void AdjustNumericParameter(NumericParameters parameter, int adjustment, string database);
        /// <summary>
        /// This overload has no adjustment argument; it takes only the NumericParameter object.
        /// </summary>
        void AdjustNumericParameter(NumericParameter parameter);
        void SetNumericParameter(NumericParameters parameter, int value);
        void SetNumericParameter(NumericParameters parameter, int value, string database);
        void SetNumericParameter(NumericParameter parameter);
        void SetStringParameter(StringParameters parameter, string value);
        void SetStringParameter(StringParameters parameter, string value, string database);
        void SetStringParameter(StringParameter parameter);
    }
}
