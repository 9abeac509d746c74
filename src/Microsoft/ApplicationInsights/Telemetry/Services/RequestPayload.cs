namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// RequestPayload class holding a set of beacons sent to the ingestion service.
    /// </summary>
    [DataContract]
    internal class RequestPayload
    {
        /// <summary>
        /// Gets or sets a value indicating whether more data is supplied.
        /// </summary>
        [DataMember(Name = "moreData", IsRequired = true)]
        internal bool MoreData { get; set; }
        
        /// <summary>
        /// Gets or sets the sequence ID.
        /// </summary>
        [DataMember(Name = "sequenceId", IsRequired = true)]
        internal int SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        [DataMember(Name = "sid", IsRequired = true)]
        internal string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the time stamp of start of request.
        /// </summary>
        [DataMember(Name = "timeStamp", IsRequired = true)]
        internal string TimeStampInUtc { get; set; }

        /// <summary>
        /// Gets or sets the transactions.
        /// </summary>
        [DataMember(Name = "transactions", IsRequired = true)]
        internal IEnumerable<Beacon> Beacons { get; set; }

        /// <summary>
        /// Gets or sets a boolean value indicates whether this data is from a developer's machine.
        /// </summary>
        [DataMember(Name = "idd", IsRequired = true)]
        internal bool IsDeveloperData { get; set; }

        /// <summary>
        /// Gets or sets the developer name (OS login name).
        /// </summary>
        [DataMember(Name = "devName", IsRequired = false)]
        internal string DevName { get; set; }

        /// <summary>
        /// Gets or sets the developer machine name.
        /// </summary>
        [DataMember(Name = "devMachine", IsRequired = false)]
        internal string DevMachine { get; set; }
    }
}
