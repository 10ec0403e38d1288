/*
 * Builds display strings and parses numbers with the invariant culture. Format adds a prefix and
 * shows the placeholder "Aucun(e)" for null, and it picks a singular or plural suffix from an int.
 * ToInt and ToFloat return zero on any parse failure.
 */
using System.Globalization;

namespace BrivaTec.MisaRia.Common.Utilities
{
    public static class StringExtensions
    {
        public static string Format(this string value, string prefix = null)
        {
            if (prefix == null)
            {
                prefix = "";
            }

            if (value == null)
            {
                return prefix + "Aucun(e)";
            }

            return prefix + value;
        }

        public static string Format(this int value, string singleSuffix, string pluralSuffix)
        {
            string suffix = singleSuffix;

            // Only values above 1 take the plural suffix, so 0, 1 and negatives use singleSuffix;
            // for example, 3 with " point"/" points" gives "3 points".
            if (value > 1)
            {
                suffix = pluralSuffix;
            }

            return value.ToInvariantString() + suffix;
        }

        public static int ToInt(this string value)
        {
            try
            {
                return int.Parse(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any failure, including null, empty or "abc", returns 0, which looks the same as
                // a successfully parsed "0".
                return 0;
            }
        }

        public static float ToFloat(this string value)
        {
            try
            {
                // Invariant parsing reads "3.5" as 3.5 under every system locale.
                return float.Parse(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0f;
            }
        }

        public static string ToInvariantString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToInvariantString(this float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
