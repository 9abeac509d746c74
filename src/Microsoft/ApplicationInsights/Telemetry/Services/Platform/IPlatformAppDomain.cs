namespace Microsoft.ApplicationInsights.Telemetry.Services.Platform
{
    using System;

    /// <summary>
    /// Interface which deals with appDomains. It hides the OS and framework version specific implementation.
    /// </summary>
    internal interface IPlatformAppDomain
    {
        /// <summary>
        /// Event to be raised before process unload.
        /// </summary>
        event EventHandler ShuttingDown;
    }
}
