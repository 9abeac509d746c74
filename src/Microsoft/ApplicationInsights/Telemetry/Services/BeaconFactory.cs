namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The beacon factory.
    /// </summary>
    internal static class BeaconFactory
    {
        /// <summary>
        /// The event action value.
        /// </summary>
        public const string EventActionValue = "event";

        /// <summary>
        /// The source type value.
        /// </summary>
        public const string SourceTypeValue = "server";

        /// <summary>
        /// Defines the target link to identify server analytics.
        /// </summary>
        public const string TargetPage = "ServerAnalytics";

        /// <summary>
        /// The offset of local time when the type is first initialized, for example "+02:00"; it is
        /// not recomputed later. TimezoneFormat is a const, so using it above its declaration is
        /// fine, but a static readonly field declared below would still be null here.
        /// </summary>
        public static readonly string Timezone = DateTime.Now.ToString(TimezoneFormat, CultureInfo.InvariantCulture);

        /// <summary>
        /// The time zone format for the beacon.
        /// </summary>
        public const string TimezoneFormat = @"zzzz";

        /// <summary>
        /// Round-trip format. A UTC value gives text such as "2014-03-05T10:15:30.1234567Z".
        /// </summary>
        private const string TimeStampFormat = @"O";

        /// <summary>
        /// Hour-granular id. 5 March 2014 at 15:20 gives "5/3/2014 15"; the "H" is a 24-hour clock.
        /// </summary>
        private const string DefaultSessionIdFormat = @"d/M/yyyy H";

        private static string sdkVersionValue;

        /// <summary>
        /// Gets the user id for the machine.
        /// </summary>
        private static readonly string UserIdForMachine = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets the SDK version value.
        /// </summary>
        public static string SdkVersionValue
        {
            get
            {
                // Lazily cached. Threads that race here each compute and store the same string, so
                // the outcome does not depend on which one wins.
                if (BeaconFactory.sdkVersionValue == null)
                {
                    BeaconFactory.sdkVersionValue = typeof(BeaconFactory).Assembly.GetName().Version.ToString();
                }

                return BeaconFactory.sdkVersionValue;
            }
        }

        /// <summary>
        /// Create a beacon with the values set from configurations, pre-defined code-less properties and dimensions.
        /// </summary>
        /// <param name="configurations">The configurations.</param>
        /// <param name="serverDimensions">The server dimensions.</param>
        /// <param name="naturalDimensions">The natural dimensions.</param>
        /// <returns> The fully populated beacon. </returns>
        public static Beacon GetBeacon(Configurations configurations, ServerDimensions serverDimensions, NaturalDimensions naturalDimensions)
        {
            var beacon = new Beacon();

            // Collectors run first, so their values act as defaults. The dimensions below replace
            // a value only when they are non-empty.
            foreach (var property in PropertyCollector.KnownCollectors)
            {
                property.UpdateProperties(beacon);
            }

            beacon.ProfileId = configurations.ApplicationInsightsId;
            // Every beacon carries its own creation time. EventsProcessor.Serialize reuses the
            // first beacon's value as the request timestamp.
            beacon.EventTimeInUtc = GetFormattedUtcTimeStamp(HighResolutionDateTime.UtcNow);

            // Not Used with AI
            beacon.Data = string.Empty;
            // Data is replaced with the serialized event payload when events are converted to
            // beacons for upload.
            beacon.Duration = string.Empty;
            beacon.RandomNumber = string.Empty;

            // Server Dimensions
            beacon.AppVersion = DimensionOrDefaultValue(serverDimensions.DeploymentId, beacon.AppVersion);
            // A blank dimension keeps the collector's value. If the collector left the property
            // null, the blank dimension value itself is stored.
            beacon.SourceDataCentre = DimensionOrDefaultValue(serverDimensions.DataCenter, beacon.SourceDataCentre);
            beacon.SourceInstanceNumber = DimensionOrDefaultValue(serverDimensions.RoleInstanceOrMachineName, beacon.SourceInstanceNumber);
            beacon.SourceRoleName = DimensionOrDefaultValue(serverDimensions.RoleOrClusterName, beacon.SourceRoleName);
            beacon.SourceRoleType = DimensionOrDefaultValue(serverDimensions.RoleOrClusterType, beacon.SourceRoleType);

            // These values are never empty, so they always replace whatever a collector set.
            beacon.EventAction = DimensionOrDefaultValue(EventActionValue, beacon.EventAction);
            beacon.SdkVersion = DimensionOrDefaultValue(SdkVersionValue, beacon.SdkVersion);
            beacon.SourceType = DimensionOrDefaultValue(SourceTypeValue, beacon.SourceType);
            beacon.TargetPage = DimensionOrDefaultValue(TargetPage, beacon.TargetPage);
            beacon.TimeZone = DimensionOrDefaultValue(Timezone, beacon.TimeZone);

            // Natural Dimensions
            beacon.AppAccountId = DimensionOrDefaultValue(naturalDimensions.AccountId, beacon.AppAccountId);
            // Precedence: the developer's BeaconId, then the developer's UserId, then the
            // hour-based session id from the current UTC time.
            beacon.BeaconId = DimensionOrDefaultValue(GetBeaconId(naturalDimensions), beacon.BeaconId);
            beacon.Browser = DimensionOrDefaultValue(naturalDimensions.Browser, beacon.Browser);
            beacon.Language = DimensionOrDefaultValue(naturalDimensions.Language, beacon.Language);
            beacon.OperatingSystem = DimensionOrDefaultValue(naturalDimensions.OperatingSystem, beacon.OperatingSystem);
            beacon.UserAgent = DimensionOrDefaultValue(naturalDimensions.UserAgent, beacon.UserAgent);
            // Without a developer UserId, every beacon in this process shares one GUID created at
            // type initialization.
            beacon.UserId = DimensionOrDefaultValue(GetUserId(naturalDimensions), beacon.UserId);
            beacon.CustomerUserId = DimensionOrDefaultValue(naturalDimensions.CustomerUserId, beacon.CustomerUserId);

            // Passing an empty string does not clear the property. Any non-null value a collector
            // set is kept.
            string clientIPAddress = configurations.CollectClientIPAddress ? naturalDimensions.ClientIPAddress : string.Empty;
            beacon.ClientIpAddress = DimensionOrDefaultValue(clientIPAddress, beacon.ClientIpAddress);
            return beacon;
        }

        /// <summary>
        /// Get the formatted UTC timestamp.
        /// </summary>
        /// <param name="dateTime"> The date and time to format. </param>
        /// <returns> A date and time formatted in ISO format. </returns>
        public static string GetFormattedUtcTimeStamp(DateTime dateTime)
        {
            return dateTime.ToString(TimeStampFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Generate session id based on date time.
        /// </summary>
        /// <param name="dateTime">The current date time.</param>
        /// <returns>
        /// A new session id based on date and time.
        /// </returns>
        public static string GenerateSessionIdBasedOnDateTime(DateTime dateTime)
        {
            return dateTime.ToString(DefaultSessionIdFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns dimension value when it is not defined else returns default value.
        /// </summary>
        /// <param name="dimensionValue">It is the received value of the dimension.</param>
        /// <param name="defaultValue">It is the default value to be set if the dimension value is null or empty.</param>
        /// <returns> Dimension value or default value. </returns>
        private static string DimensionOrDefaultValue(string dimensionValue, string defaultValue)
        {
            // Examples: ("", "x") gives "x"; ("", null) gives ""; (null, null) gives null; ("a",
            // "x") gives "a".
            if (defaultValue != null && string.IsNullOrEmpty(dimensionValue))
            {
                return defaultValue;
            }

            return dimensionValue;
        }

        /// <summary>
        /// Get the beacon id.
        /// </summary>
        /// <param name="naturalDimensions"> The natural dimensions. </param>
        /// <returns> The beacon an id. </returns>
        private static string GetBeaconId(NaturalDimensions naturalDimensions)
        {
            if (IsBeaconIdSetByDeveloper(naturalDimensions))
            {
                return naturalDimensions.BeaconId;
            }

            return IsUserIdSetByDeveloper(naturalDimensions) ? naturalDimensions.UserId : GenerateSessionIdBasedOnDateTime(DateTime.UtcNow);
        }

        /// <summary>
        /// Gets the user id.
        /// </summary>
        /// <param name="naturalDimensions"> The natural dimensions. </param>
        /// <returns> The user Id. </returns>
        private static string GetUserId(NaturalDimensions naturalDimensions)
        {
            return IsUserIdSetByDeveloper(naturalDimensions) ? naturalDimensions.UserId : UserIdForMachine;
        }

        /// <summary>
        /// Verifies if the UserId was set by the developer.
        /// </summary>
        /// <param name="naturalDimensions"> The natural dimensions. </param>
        /// <returns>
        /// If set, returns <see langword="true"/>; otherwise <see langword="false"/>
        /// </returns>
        private static bool IsUserIdSetByDeveloper(NaturalDimensions naturalDimensions)
        {
            return !naturalDimensions.UserId.IsNullOrWhitespace();
        }

        /// <summary>
        /// Verifies if the BeaconId was set by the developer.
        /// </summary>
        /// <param name="naturalDimensions"> The natural dimensions. </param>
        /// <returns>
        /// If set, returns <see langword="true"/>; otherwise <see langword="false"/>
        /// </returns>
        private static bool IsBeaconIdSetByDeveloper(NaturalDimensions naturalDimensions)
        {
            return !naturalDimensions.BeaconId.IsNullOrWhitespace();
        }
    }
}
