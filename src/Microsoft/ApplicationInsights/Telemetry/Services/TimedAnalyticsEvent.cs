namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// AnalyticsEvent specialization for events send over an interval of time.
    /// </summary>
    internal sealed class TimedAnalyticsEvent : AnalyticsEvent, ITimedAnalyticsEvent
    {
        private readonly Action<AnalyticsEvent> _eventSender;
        private readonly Stopwatch _stopwatch;
        private readonly Configurations _configurations;

        private int _disposed;
        private volatile bool _isCancelled;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedAnalyticsEvent" /> class.
        /// </summary>
        /// <param name="eventName">Event name</param>
        /// <param name="beacon">Beacon data</param>
        /// <param name="eventSender">Event sender delegate</param>
        /// <param name="properties">The custom properties to be sent along with the event.</param>
        /// <param name="configurations">Configuration instance.</param>
        public TimedAnalyticsEvent(string eventName, Beacon beacon, Action<AnalyticsEvent> eventSender, IEnumerable<KeyValuePair<string, object>> properties, Configurations configurations) : base(eventName, beacon)
        {
            this._disposed = 0;
            this._eventSender = eventSender;
            this._configurations = configurations;

            // Property keys ignore case; duplicate keys that differ only in case make ToDictionary
            // throw.
            this.Properties = properties == null ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) : 
                                                   properties.ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);

            // Timing starts when the event is created, not when it is first used.
            this._stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Utilizes the using pattern to enable more intuitive syntax around events that come in pairs, start and stop of editing, or similarly named.        
        /// </summary>
        public void Dispose()
        {
            this.End();
        }

        /// <summary>
        /// Utilizes the using pattern to enable more intuitive syntax around events that come in pairs, start and stop of editing, or similarly named.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "public Api should not throw any Exception")]
        public void End()
        {
            // End is public and must not throw, so any failure is only logged.
            try
            {
                this.EndTimedEvent();
            }
            catch (Exception e)
            {
                Logger.Instance.TraceError("Exception while ending TimedAnalyticsEvent: {0}", e);
            }
        }

        /// <summary>
        /// Cancels the timed event so nothing will get logged.
        /// </summary>
        public void Cancel()
        {
            // Cancelling after the event is ended or cancelled does nothing.
            if (this.IsDisposedOrCancelled())
            {
                return;
            }

            this._stopwatch.Stop();
            _isCancelled = true;

            string debugMessage = this.IsPropertiesNullOrEmpty() ?
                                    DebugOutputFormatStrings.TimedAnalyticsEventCancelledWithoutProperties :
                                    DebugOutputFormatStrings.TimedAnalyticsEventCancelledWithProperties;

            DebuggerLogger.Instance.LogDebugMessage(
                debugMessage,
                this.Name,
                DebuggerLogger.Instance.GetDebugMessageFromDictionary(this.Properties));
        }

        /// <summary>
        /// Gets the Analytics event custom properties. 
        /// </summary>
        public IDictionary<string, object> Properties { get; private set; }

        #region Private

        private bool IsDisposedOrCancelled()
        {
            return (this._disposed != 0) || this._isCancelled;
        }

        private bool CheckPreConditions()
        {
            return !this.IsDisposedOrCancelled() && this._configurations.IsStartedAndEnabled();
        }

        private bool IsPropertiesNullOrEmpty()
        {
            return this.Properties == null || this.Properties.Count == 0;
        }

        private void EndTimedEvent()
        {
            // The stopwatch stops first, so the recorded time does not include sending.
            this._stopwatch.Stop();

            // If analytics is not started and enabled, the event is dropped, and it is not marked
            // disposed.
            if (!this.CheckPreConditions())
            {
                return;
            }

            // The exchange lets only the first End or Dispose send the event, even across threads.
            int previousValue = Interlocked.CompareExchange(ref this._disposed, 1, 0);
            if (previousValue == 0 && this._eventSender != null)
            {
                var elapsedTime = this._stopwatch.ElapsedMilliseconds;
                // Duration is written in invariant culture milliseconds, for example "1532".
                if (elapsedTime >= 0)
                {
                    BeaconData.Duration = elapsedTime.ToString(CultureInfo.InvariantCulture);
                }

                ConvertToDimensionAndMetric(Properties);

                this._eventSender.Invoke(this);

                var debugMessage =  this.IsPropertiesNullOrEmpty() ? 
                                            DebugOutputFormatStrings.TimedAnalyticsEventLoggedWithoutProperties : 
                                            DebugOutputFormatStrings.TimedAnalyticsEventLoggedWithProperties;

                DebuggerLogger.Instance.LogDebugMessage(
                    debugMessage,
                     this.Name,
                     elapsedTime,
                    DebuggerLogger.Instance.GetDebugMessageFromDictionary(this.Properties));
                // Properties are cleared once sent so that later reads see an empty set.
                this.Properties.Clear();
            }
        }
        #endregion Private
    }
}
