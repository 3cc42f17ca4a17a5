/*
 * Helpers for nullable decimals and rounding.
 */
using System;

namespace Braremex.Module.Purchasing.Application
{
    public static class Extensions
    {
        public static decimal Value(this decimal? value)
        {
            return value.GetValueOrDefault();
        }

        public static decimal RoundTo(this decimal value, int decimalPlaces)
        {
            // Midpoint values round to even: 2.345 at two places gives 2.34.
            return Math.Round(value, decimalPlaces);
        }
    }
}
