namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using Microsoft.ApplicationInsights.Telemetry.Services.Platform;

    /// <summary>
    /// Raises an event when the current application domain unloads, the process exits or an unhandled exception occurs.
    /// </summary>
    internal sealed class PlatformAppDomain : IPlatformAppDomain
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlatformAppDomain"/> class.
        /// </summary>
        public PlatformAppDomain()
        {
            // The same handler is used for all three sources, so subscribers must not assume which
            // one fired; on an unhandled exception e is an UnhandledExceptionEventArgs.
            AppDomain.CurrentDomain.DomainUnload += this.ShutDownHandler;
            AppDomain.CurrentDomain.ProcessExit += this.ShutDownHandler;
            AppDomain.CurrentDomain.UnhandledException += this.ShutDownHandler;
        }

        /// <summary>
        /// Event to be raised before process unload.
        /// </summary>
        public event EventHandler ShuttingDown;

        /// <summary>
        /// ShuttingDown can fire more than once, for example on an unhandled exception followed by
        /// exit; subscribers must tolerate repeats.
        /// </summary>
        private void ShutDownHandler(object sender, EventArgs e)
        {
            // Copied to a local so a concurrent unsubscribe cannot null the field between the
            // check and the call.
            EventHandler handler = this.ShuttingDown;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
