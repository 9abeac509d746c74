namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Diagnostics;

    /// <summary>
    /// Provide all the functionalities needed for integrating AnalyticsManager for VS
    /// </summary>
    internal class VsPlatform : IVsPlatform
    {
        /// <summary>
        /// Reports whether a managed debugger is attached to this process.
        /// </summary>
        public bool IsDebuggerAttached()
        {
            return Debugger.IsAttached;
        }
    }
}
