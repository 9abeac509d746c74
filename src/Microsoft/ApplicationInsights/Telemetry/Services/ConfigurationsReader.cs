/*
 * Merges the settings read through a MonitoringSettingsReader over a set of defaults into a new
 * Configurations. The component id comes from the component settings and every other value from
 * the server analytics settings. A value the reader does not return, or one that does not convert,
 * falls back to the matching default.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using Microsoft.ApplicationInsights.Telemetry.Services.Platform;

    /// <summary>
    /// Builds the configurations from the settings file: each setting that the file holds and that
    /// parses replaces the default.
    /// </summary>
    internal static class ConfigurationsReader
    {
        /// <summary>
        /// The defaults are dereferenced only for a setting that comes back null, because ??
        /// evaluates its right side only then. The result is a new object, and the defaults object
        /// itself is not changed.
        /// </summary>
        public static Configurations GetConfigurationsFromReader(MonitoringSettingsReader reader, Configurations defaults)
        {
            return new Configurations
            {
                ApplicationInsightsId = reader.GetComponentSetting("ComponentId") ?? defaults.ApplicationInsightsId,
                Enabled = reader.GetServerAnalyticsSetting("enabled").ToBoolean() ?? defaults.Enabled,
                DataUploadIntervalInSeconds = reader.GetServerAnalyticsSetting("DataUploadIntervalInSeconds").ToDouble() ?? defaults.DataUploadIntervalInSeconds,
                AutoFillClientPropertiesFromRequest = reader.GetServerAnalyticsSetting("AutoFillClientPropertiesFromRequest").ToBoolean() ?? defaults.AutoFillClientPropertiesFromRequest,
                CollectClientIPAddress = reader.GetServerAnalyticsSetting("CollectClientIPAddress").ToBoolean() ?? defaults.CollectClientIPAddress,
                DataCollectionUri = ToUri(reader.GetServerAnalyticsSetting("DataCollectionUri")) ?? defaults.DataCollectionUri,
                DeveloperModeDataCollectionUri = ToUri(reader.GetServerAnalyticsSetting("DeveloperModeDataCollectionUri")) ?? defaults.DeveloperModeDataCollectionUri,
                IsDeveloperMode = reader.GetServerAnalyticsSetting("DeveloperMode").ToBoolean() ?? defaults.IsDeveloperMode,
                CollectUserName = reader.GetServerAnalyticsSetting("CollectUserName").ToBoolean() ?? defaults.CollectUserName,
                CollectMachineName = reader.GetServerAnalyticsSetting("CollectMachineName").ToBoolean() ?? defaults.CollectMachineName
            };
        }

        /// <summary>
        /// Only absolute URIs count: a relative value such as "collect/v1", or a missing one, makes
        /// TryCreate fail and gives null, so the default is used.
        /// </summary>
        private static Uri ToUri(string value)
        {
            Uri uri;
            return Uri.TryCreate(value, UriKind.Absolute, out uri) ? uri : null;
        }
    }
}
