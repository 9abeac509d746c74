/*
 * Shapes the per-event data that EventsProcessor serializes into Beacon.Data: a required event
 * list plus optional metric and dimension name/value pairs.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Holder class which will be formatted to JSON before transferring to server.
    /// </summary>
    [DataContract]
    internal class Data
    {
        [DataMember(Name = "evt", IsRequired = true)]
        internal IEnumerable<EventData> EventData { get; set; }

        /// <summary>
        /// EmitDefaultValue = false drops the key entirely when the collection is null, instead of
        /// writing null.
        /// </summary>
        [DataMember(Name = "met", IsRequired = false, EmitDefaultValue = false)]
        internal IEnumerable<StringPair> Metrics { get; set; }

        [DataMember(Name = "prp", IsRequired = false, EmitDefaultValue = false)]
        internal IEnumerable<StringPair> Dimensions { get; set; }
    }

    /// <summary>
    /// Both members are always written, even when their value is null.
    /// </summary>
    [DataContract]
    internal class StringPair
    {
        [DataMember(Name = "pN", IsRequired = true)]
        internal string PairName { get; set; }

        [DataMember(Name = "pV", IsRequired = true)]
        internal string PairValue { get; set; }
    }
}
