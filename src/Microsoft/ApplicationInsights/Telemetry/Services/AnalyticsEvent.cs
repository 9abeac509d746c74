namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// One named event with the beacon that describes where it happened and its custom data.
    /// </summary>
    internal class AnalyticsEvent
    {
        public AnalyticsEvent(string eventName, Beacon beacon)
        {
            this.Name = eventName;
            this.BeaconData = beacon;
            this.Data = new Data { EventData = new[] { new EventData { EventName = eventName } } };
        }

        public string Name { get; private set; }

        public Beacon BeaconData { get; private set; }

        public Data Data { get; private set; }

        /// <summary>
        /// Numeric properties become metrics and all others dimensions, each value in invariant
        /// text; nothing is added for null or empty properties.
        /// </summary>
        public void ConvertToDimensionAndMetric(IEnumerable<KeyValuePair<string, object>> properties)
        {
            if (properties == null || !properties.Any())
            {
                return;
            }

            var metrics = new List<StringPair>();
            var dimensions = new List<StringPair>();
            foreach (var property in properties)
            {
                var pair = new StringPair { PairName = property.Key, PairValue = Convert.ToString(property.Value, CultureInfo.InvariantCulture) };
                (IsNumeric(property.Value) ? metrics : dimensions).Add(pair);
            }

            this.Data.Metrics = metrics.Count > 0 ? metrics : null;
            this.Data.Dimensions = dimensions.Count > 0 ? dimensions : null;
        }

        private static bool IsNumeric(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }
    }

    /// <summary>
    /// An event that measures the time until it is ended; a cancelled one sends nothing.
    /// </summary>
    public interface ITimedAnalyticsEvent : IDisposable
    {
        void End();

        void Cancel();
    }
}
