namespace Microsoft.ApplicationInsights.Telemetry.Services.Platform
{
    using System;

    /// <summary>
    /// Extension methods.
    /// </summary>
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Parses given string into Boolean value or null if not possible.
        /// </summary>
        /// <param name="s">String to parse.</param>
        /// <returns>Nullable boolean.</returns>
        internal static bool? ToBoolean(this string s)
        {
            bool result;

            // TryParse accepts "true" or "false" in any case with surrounding whitespace; null,
            // empty or any other text gives null rather than false.
            if (Boolean.TryParse(s, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Parses given string into uint value or null if not possible.
        /// </summary>
        /// <param name="s">String to parse.</param>
        /// <returns>Nullable unsigned int.</returns>
        internal static uint? ToUInt(this string s)
        {
            uint result;

            // Negative numbers, values above 4294967295, decimals and null all give null.
            if (UInt32.TryParse(s, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Parses given string into double or null if not possible.
        /// </summary>
        /// <param name="s">String to parse.</param>
        /// <returns>Nullable double.</returns>
        internal static double? ToDouble(this string s)
        {
            double result;

            // Parses with the current culture, so "1.5" can fail or parse differently where the
            // decimal separator is a comma.
            if (Double.TryParse(s, out result))
            {
                return result;
            }

            return null;
        }
    }
}
