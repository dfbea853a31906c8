/*
 * Adds a string-to-double parse that reports failure instead of throwing, plus a shared en-US
 * number format for culture-independent parsing.
 */
using System;
using System.Globalization;

namespace ExcelFacade
{
    static class Extension
    {
        public static NumberFormatInfo formatProviderUS = new CultureInfo("en-US", false).NumberFormat;

        /// <summary>
        /// Returns false with d = 0 on any parse failure; a null provider falls back to the current
        /// culture.
        /// </summary>
        public static bool TryToDouble(this string s, out double d, IFormatProvider provider)
        {
            d = 0;
            try
            {
                if (provider != null)
                {
                    d = Double.Parse(s, NumberStyles.Float, provider);
                }
                else
                {
                    d = Double.Parse(s, NumberStyles.Float);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
    }
}
