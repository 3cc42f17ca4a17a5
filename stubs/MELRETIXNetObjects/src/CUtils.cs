// Stand-in for the legacy MELRETIXNetObjects engine: "variant" conversion helpers.
using System;
using System.Globalization;

namespace MELRETIXNetObjects
{
    public static class CUtils
    {
        public static int VarAsInt(object value)
        {
            if (IsEmpty(value))
                return 0;
            if (value is string text)
                return decimal.TryParse(text.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var number) ? (int)number : 0;
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return 0; }
        }

        public static string VarAsStr(object value)
        {
            if (IsEmpty(value))
                return string.Empty;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static decimal VarAsDecimal(object value)
        {
            if (IsEmpty(value))
                return 0m;
            if (value is string text)
                return decimal.TryParse(text.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var number) ? number : 0m;
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return 0m; }
        }

        public static string DataValueAsStr(IPSFNetDataItem item, int fieldIndex, string defaultValue = "")
        {
            var value = item?.Value(fieldIndex);
            return IsEmpty(value) ? defaultValue : VarAsStr(value);
        }

        public static int DataValueAsInt(IPSFNetDataItem item, int fieldIndex, int defaultValue = 0)
        {
            var value = item?.Value(fieldIndex);
            return IsEmpty(value) ? defaultValue : VarAsInt(value);
        }

        public static DateTime DataValueAsDate(IPSFNetDataItem item, int fieldIndex)
        {
            var value = item?.Value(fieldIndex);
            if (value is DateTime date)
                return date;
            return DateTime.TryParse(VarAsStr(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        /// <summary>null, DBNull, "" and int.MinValue all mean "no value".</summary>
        internal static bool IsEmpty(object value)
        {
            return value == null || value is DBNull || (value is string text && text.Length == 0) || (value is int number && number == int.MinValue);
        }

        /// <summary>Loose equality of two field values: numbers by value, text without case.</summary>
        internal static bool Same(object a, object b)
        {
            if (IsEmpty(a) || IsEmpty(b))
                return IsEmpty(a) && IsEmpty(b);
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            if (a is DateTime da && b is DateTime db)
                return da == db;
            return string.Equals(VarAsStr(a).Trim(), VarAsStr(b).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is decimal || value is double || value is float || value is Enum;
        }
    }
}
