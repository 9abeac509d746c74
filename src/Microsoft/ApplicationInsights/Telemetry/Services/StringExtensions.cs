namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.IO;

    internal static class StringExtensions
    {
        public const int MaxStringLengthForAnyValueSentToServer = 2000;

        public static bool IsNullOrWhitespace(this string value)
        {
            // Whitespace-only strings count as empty, for example "   ".
            return string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim());
        }

        /// <summary>
        /// Replaces invalid file path char with '_'.
        /// </summary>
        /// <param name="value">string to be sanitized.</param>
        /// <returns>sanitized string</returns>
        public static string SanitizePathString(string value)
        {
            if (IsNullOrWhitespace(value))
            {
                // Null, empty and whitespace values are returned unchanged.
                return value;
            }

            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Every character not allowed in a file name becomes '_', so "a/b" on Windows
                // becomes "a_b".
                value = value.Replace(c, '_');
            }

            return value;
        }

        /// <summary>
        /// Truncates the string that exceeds the maximum server allowed length.
        /// </summary>
        /// <param name="value">String that need to be truncated.</param>
        /// <returns>Truncated string.</returns>
        public static string TruncateStringValueIfExceedsMaxAllowedLength(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= MaxStringLengthForAnyValueSentToServer)
            {
                return value;
            }

            // Keeps the first 2000 characters; a 2500-character value is cut to 2000.
            return value.Substring(0, MaxStringLengthForAnyValueSentToServer);
        }
    }
}
