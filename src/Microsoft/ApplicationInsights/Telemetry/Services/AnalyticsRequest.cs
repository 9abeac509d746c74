/*
 * Records a request's client properties and the events logged on it. Each Client* setter writes a
 * debugger message and then stores the value in the natural dimensions. Each event must pass
 * CanLog, is stamped with a beacon built from the configurations, the server dimensions and those
 * natural dimensions, and is then added to the core's event store. Timed events pass the same
 * check, but the add waits until the event ends, because the store's AddEvent is handed to the
 * event as its sender. Disposing the request frees the request context held by the core's store.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A request: its client's properties, and the events logged on it.
    /// </summary>
    public interface IAnalyticsRequest : IDisposable
    {
        string ClientOperatingSystem { get; set; }

        string ClientLanguage { get; set; }

        string ClientBrowser { get; set; }

        string ClientIPAddress { get; set; }

        void LogEvent(string eventName);

        void LogEvent(string eventName, IEnumerable<KeyValuePair<string, object>> properties);

        ITimedAnalyticsEvent StartTimedEvent(string eventName);
    }

    /// <summary>
    /// A request whose properties live in the request context store, so every view of the current
    /// request shares them.
    /// </summary>
    internal class AnalyticsRequest : IAnalyticsRequest
    {
        /// <summary>
        /// Supplies the configurations, server dimensions, event store and request context store.
        /// They are read from the core on every call rather than captured at construction, so each
        /// call sees whatever the core holds at that moment.
        /// </summary>
        private readonly AnalyticsCore _core;
        /// <summary>
        /// Shared by reference: the Client* properties read and write this object directly, and
        /// GetBeacon passes it into every beacon.
        /// </summary>
        private readonly NaturalDimensions _naturalDimensions;

        public AnalyticsRequest(AnalyticsCore core, NaturalDimensions naturalDimensions)
        {
            this._core = core;
            this._naturalDimensions = naturalDimensions;
        }

        public string ClientOperatingSystem
        {
            get { return this._naturalDimensions.OperatingSystem; }
            // Logged writes the debug message first and returns the value unchanged, so a null or
            // empty value is stored exactly as given.
            set { this._naturalDimensions.OperatingSystem = Logged(DebugOutputFormatStrings.ClientOperatingSystem, value); }
        }

        public string ClientLanguage
        {
            get { return this._naturalDimensions.Language; }
            set { this._naturalDimensions.Language = Logged(DebugOutputFormatStrings.ClientLanguage, value); }
        }

        public string ClientBrowser
        {
            get { return this._naturalDimensions.Browser; }
            set { this._naturalDimensions.Browser = Logged(DebugOutputFormatStrings.ClientBrowser, value); }
        }

        public string ClientIPAddress
        {
            get { return this._naturalDimensions.ClientIPAddress; }
            set { this._naturalDimensions.ClientIPAddress = Logged(DebugOutputFormatStrings.ClientIPAddress, value); }
        }

        public void LogEvent(string eventName)
        {
            // A null property list takes the "without properties" branch of the debug message in
            // the overload below.
            this.LogEvent(eventName, null);
        }

        public void LogEvent(string eventName, IEnumerable<KeyValuePair<string, object>> properties)
        {
            // When CanLog fails, nothing reaches the event store, and CanLog has already written
            // the reason to the debugger.
            if (!this.CanLog(eventName, DebugOutputFormatStrings.LogEventWhenDisabled, DebugOutputFormatStrings.LogEventWhenComponentIdIsInvalid))
            {
                return;
            }

            var analyticsEvent = new AnalyticsEvent(eventName, this.GetBeacon());
            // The properties are enumerated here and again for the debug message, so the sequence
            // should give the same pairs each time it is read.
            analyticsEvent.ConvertToDimensionAndMetric(properties);
            this._core.EventStore.AddEvent(analyticsEvent);

            // Null and empty lists both give the short message; only a list with at least one pair
            // is formatted into the message.
            if (properties == null || !properties.Any())
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.LogEventWithoutProperties, eventName);
            }
            else
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.LogEventWithProperties, eventName, DebuggerLogger.Instance.GetDebugMessageFromDictionary(properties));
            }
        }

        /// <summary>
        /// Where nothing may be logged, the event is still handed out, and sends nothing when
        /// it ends.
        /// </summary>
        public ITimedAnalyticsEvent StartTimedEvent(string eventName)
        {
            // The sender stays null when CanLog fails, so the returned event has nowhere to send
            // itself. Callers get an event either way and need no null check.
            Action<AnalyticsEvent> sender = null;
            if (this.CanLog(eventName, DebugOutputFormatStrings.StartTimedEventWhenDisabled, DebugOutputFormatStrings.StartTimedEventWhenComponentIdIsInvalid))
            {
                sender = this._core.EventStore.AddEvent;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.TimedAnalyticsEventStartedWithoutProperties, eventName);
            }

            // The beacon is built now, when the event starts, and the properties argument is null.
            // The configurations are passed to the event as well.
            return new TimedAnalyticsEvent(eventName, this.GetBeacon(), sender, null, this._core.Configurations);
        }

        /// <summary>
        /// Ends the request: its context is freed.
        /// </summary>
        public void Dispose()
        {
            // FreeRequestContext takes no argument, so it frees whatever context the store
            // currently holds, not _naturalDimensions as such.
            this._core.RequestContextStore.FreeRequestContext();
        }

        private static string Logged(string format, string value)
        {
            DebuggerLogger.Instance.LogDebugMessage(format, value);
            return value;
        }

        private Beacon GetBeacon()
        {
            return BeaconFactory.GetBeacon(this._core.Configurations, this._core.ServerDimensions, this._naturalDimensions);
        }

        /// <summary>
        /// The checks run in a fixed order: enabled, then a valid id, then a name that is not
        /// blank. The first failure returns false and logs only its own message; for example, a
        /// disabled configuration with a blank name logs only whenDisabled. The two format
        /// arguments let LogEvent and StartTimedEvent report the first two failures in their own
        /// words.
        /// </summary>
        private bool CanLog(string eventName, string whenDisabled, string whenIdIsInvalid)
        {
            Configurations configurations = this._core.Configurations;
            if (!configurations.Enabled)
            {
                DebuggerLogger.Instance.LogDebugMessage(whenDisabled, eventName);
                return false;
            }

            if (!configurations.IsApplicationInsightsIdValid)
            {
                DebuggerLogger.Instance.LogDebugMessage(whenIdIsInvalid, eventName);
                return false;
            }

            if (eventName.IsNullOrWhitespace())
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.InvalidEventName, eventName);
                return false;
            }

            return true;
        }
    }
}
