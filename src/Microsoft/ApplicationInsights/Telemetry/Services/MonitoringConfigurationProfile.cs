namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The parts of Application Insights whose settings a profile may hold.
    /// </summary>
    internal enum MonitoringPlugin
    {
        ServerAnalytics
    }

    /// <summary>
    /// ApplicationInsights.config: profiles of settings, of which one is active.
    /// <code>
    /// &lt;ApplicationInsights xmlns="http://schemas.microsoft.com/ApplicationInsights/2013/Settings"&gt;
    ///   &lt;ActiveProfile&gt;Production&lt;/ActiveProfile&gt;
    ///   &lt;Profiles&gt;
    ///     &lt;Profile name="Production"&gt;
    ///       &lt;ServerAnalytics enabled="true"&gt;...&lt;/ServerAnalytics&gt;
    ///       &lt;ComponentSettings&gt;...&lt;/ComponentSettings&gt;
    ///     &lt;/Profile&gt;
    ///   &lt;/Profiles&gt;
    /// &lt;/ApplicationInsights&gt;
    /// </code>
    /// Without ActiveProfile the first profile is active.
    /// </summary>
    internal class MonitoringConfigurationProfile
    {
        private static readonly XNamespace SettingsNamespace = "http://schemas.microsoft.com/ApplicationInsights/2013/Settings";

        private readonly XElement _activeProfile;

        private MonitoringConfigurationProfile(XElement activeProfile)
        {
            this._activeProfile = activeProfile;
        }

        /// <summary>
        /// Null when the file holds no profile; a missing or malformed file throws.
        /// </summary>
        public static MonitoringConfigurationProfile LoadConfigurationFile(string path)
        {
            XElement root = XDocument.Load(path).Root;
            var profiles = root.Elements(SettingsNamespace + "Profiles").Elements(SettingsNamespace + "Profile").ToList();
            string activeName = (string)root.Element(SettingsNamespace + "ActiveProfile");

            XElement active = string.IsNullOrEmpty(activeName) ? profiles.FirstOrDefault() : profiles.FirstOrDefault(p => (string)p.Attribute("name") == activeName);
            return active == null ? null : new MonitoringConfigurationProfile(active);
        }

        public string GetActiveProfileValue()
        {
            return (string)this._activeProfile.Attribute("name");
        }

        /// <summary>
        /// The active profile as the ProfileSettings document that MonitoringSettingsReader reads,
        /// or null when the profile has nothing for the plug-in.
        /// </summary>
        public string GetConfiguration(MonitoringPlugin plugin)
        {
            if (this._activeProfile.Element(SettingsNamespace + plugin.ToString()) == null)
            {
                return null;
            }

            return new XElement(SettingsNamespace + "ProfileSettings", this._activeProfile.Elements()).ToString();
        }
    }
}
