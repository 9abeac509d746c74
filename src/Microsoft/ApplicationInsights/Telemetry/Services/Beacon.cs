/*
 * Holds one telemetry record as a flat set of strings that DataContractJsonSerializer writes under
 * the short Name keys declared on each member. BeaconFactory.GetBeacon fills it from property
 * collectors, configuration and dimensions. EventsProcessor then replaces Data with the serialized
 * event data and batches beacons into one request payload. All members are strings, so times and
 * counts are already formatted when they are set.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Runtime.Serialization;

    /// <summary>
    /// <see cref="DataContract"/> to correctly serialize into JSON for transferring to service.
    /// </summary>
    [DataContract]
    internal class Beacon
    {
        /// <summary>
        /// Name is the JSON key the service receives: changing a Name changes the wire format, but
        /// renaming the property does not. IsRequired = true only makes a missing key fail when
        /// this type is read back.
        /// </summary>
        [DataMember(Name = "jsa", IsRequired = true)]
        internal string EventAction { get; set; }

        [DataMember(Name = "jsv", IsRequired = true)]
        internal string SdkVersion { get; set; }

        [DataMember(Name = "pid", IsRequired = true)]
        internal string ProfileId { get; set; }

        [DataMember(Name = "st", IsRequired = true)]
        internal string SourceType { get; set; }

        [DataMember(Name = "av", IsRequired = true)]
        internal string AppVersion { get; set; }

        [DataMember(Name = "uid", IsRequired = true)]
        internal string UserId { get; set; }

        [DataMember(Name = "cuid", IsRequired = true)]
        internal string CustomerUserId { get; set; }

        /// <summary>
        /// GetBeacon uses the developer's BeaconId if set, else the developer's UserId, else the
        /// UTC time formatted as "d/M/yyyy H". Events without ids therefore share one value per
        /// hour.
        /// </summary>
        [DataMember(Name = "tid", IsRequired = true)]
        internal string BeaconId { get; set; }

        [DataMember(Name = "lng", IsRequired = true)]
        internal string Language { get; set; }

        [DataMember(Name = "uagt", IsRequired = true)]
        internal string UserAgent { get; set; }

        [DataMember(Name = "sdc", IsRequired = true)]
        internal string SourceDataCentre { get; set; }

        [DataMember(Name = "srl", IsRequired = true)]
        internal string SourceRoleName { get; set; }

        [DataMember(Name = "srt", IsRequired = true)]
        internal string SourceRoleType { get; set; }

        [DataMember(Name = "sin", IsRequired = true)]
        internal string SourceInstanceNumber { get; set; }

        /// <summary>
        /// When CollectClientIPAddress is false the dimension becomes empty, and
        /// DimensionOrDefaultValue then keeps any value a property collector already set.
        /// </summary>
        [DataMember(Name = "cip", IsRequired = true)]
        internal string ClientIpAddress { get; set; }

        [DataMember(Name = "tp", IsRequired = true)]
        internal string TargetPage { get; set; }

        [DataMember(Name = "d", IsRequired = true)]
        internal string Duration { get; set; }

        [DataMember(Name = "tz", IsRequired = true)]
        internal string TimeZone { get; set; }

        [DataMember(Name = "edt", IsRequired = true)]
        internal string EventTimeInUtc { get; set; }

        [DataMember(Name = "br", IsRequired = false)]
        internal string Browser { get; set; }

        [DataMember(Name = "os", IsRequired = false)]
        internal string OperatingSystem { get; set; }

        [DataMember(Name = "aid", IsRequired = false)]
        internal string AppAccountId { get; set; }

        /// <summary>
        /// Gets or sets the custom data in JSON format.
        /// </summary>
        [DataMember(Name = "data", IsRequired = false)]
        internal string Data { get; set; }
        
        /// <summary>
        /// GetBeacon sets this, Data and Duration to empty strings.
        /// </summary>
        [DataMember(Name = "rnd", IsRequired = false)]
        internal string RandomNumber { get; set; }
    }
}
