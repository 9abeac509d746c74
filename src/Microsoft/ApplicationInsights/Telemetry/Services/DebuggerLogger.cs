namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// This class logs debug message to the attached debugger.  This class is only debug.
    /// </summary>
    internal class DebuggerLogger : IDebuggerLogger
    {
        /// <summary>
        /// Category passed to Debugger.Log for every message.
        /// </summary>
        private const string DebugMessageCategory = "Microsoft.ApplicationInsights.Telemetry.Services";

        /// <summary>
        /// Gets a singleton object of DebuggerLogger class.
        /// </summary>
        public static readonly IDebuggerLogger Instance = new DebuggerLogger();

        /// <summary>
        /// Gets a value indicating whether debugger is attached.
        /// </summary>
        public virtual bool IsAttached
        {
            get
            {
                return Debugger.IsAttached;
            }
        }

        /// <summary>
        /// Logs a debug message to any attached debugger.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public virtual void LogDebugMessage(string message)
        {
            // Unlike the formatting overload, this writes even with no debugger attached and does
            // no formatting, so braces in the message are safe.
            LogMessage(message);
        }

        /// <summary>
        /// Logs a debug message to any attached debugger.
        /// </summary>
        /// <param name="message">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
        public virtual void LogDebugMessage(string message, params object[] args)
        {
            // Formatting is skipped when no debugger is attached, which avoids the cost and any
            // FormatException from a bad format string.
            if (this.IsAttached)
            {
                message = string.Format(CultureInfo.CurrentCulture, message, args);

                LogMessage(message);
            }
        }

        /// <summary>
        /// Get debug message from a string enumarator (string,object).
        /// </summary>
        /// <param name="dictionary">Enumerator with string key.</param>
        /// <returns>Composited string.</returns>
        public virtual string GetDebugMessageFromDictionary(IEnumerable<KeyValuePair<string, object>> dictionary)
        {
            string debugString = string.Empty;

            // Returns an empty string when no debugger is attached or the dictionary is null, so
            // callers can log the result either way.
            if (this.IsAttached && dictionary != null)
            {
                // Each pair is formatted with the newline, key and value as arguments 0, 1 and 2
                // of KeyValuePairFormat, then joined with the Comma resource.
                debugString = string.Join(
                    DebugOutputFormatStrings.Comma,
                    dictionary.Select(
                        keyValuePair => string.Format(
                            CultureInfo.InvariantCulture, 
                            DebugOutputFormatStrings.KeyValuePairFormat,
                            Environment.NewLine,
                            keyValuePair.Key,
                            keyValuePair.Value)).ToArray());
            }

            return debugString;
        }

        /// <summary>
        /// Logs a debug message to any attached debugger.
        /// </summary>
        /// <param name="message">The message to write.</param>
        private static void LogMessage(string message)
        {
            // Level 1 with a fixed category; a newline is added because Debugger.Log does not add
            // one.
            Debugger.Log(1, DebugMessageCategory, message + Environment.NewLine);
        }
    }
}
