namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The current UTC time with the stopwatch's resolution rather than the system clock's.
    /// </summary>
    internal static class HighResolutionDateTime
    {
        private static readonly DateTime StartTime = DateTime.UtcNow;
        private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

        public static DateTime UtcNow
        {
            get { return StartTime + Stopwatch.Elapsed; }
        }
    }
}
