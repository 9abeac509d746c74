namespace Microsoft.ApplicationInsights.Telemetry.Services {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DebugOutputFormatStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DebugOutputFormatStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Microsoft.ApplicationInsights.Telemetry.Services.Resources.DebugOutputFormatStri" +
                            "ngs", typeof(DebugOutputFormatStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AccountId {
            get {
                return ResourceManager.GetString("AccountId", resourceCulture);
            }
        }
        
        internal static string ActiveProfile {
            get {
                return ResourceManager.GetString("ActiveProfile", resourceCulture);
            }
        }
        
        internal static string AnonymousId {
            get {
                return ResourceManager.GetString("AnonymousId", resourceCulture);
            }
        }
        
        internal static string AppUserId {
            get {
                return ResourceManager.GetString("AppUserId", resourceCulture);
            }
        }
        
        internal static string AutoCollectionFromUserAgent {
            get {
                return ResourceManager.GetString("AutoCollectionFromUserAgent", resourceCulture);
            }
        }
        
        internal static string AutoFillClientPropertiesFromRequestDisabled {
            get {
                return ResourceManager.GetString("AutoFillClientPropertiesFromRequestDisabled", resourceCulture);
            }
        }
        
        internal static string AutoFillClientPropertiesFromRequestEnabled {
            get {
                return ResourceManager.GetString("AutoFillClientPropertiesFromRequestEnabled", resourceCulture);
            }
        }
        
        internal static string BeginRequestSuccess {
            get {
                return ResourceManager.GetString("BeginRequestSuccess", resourceCulture);
            }
        }
        
        internal static string BeginRequestWhenComponentIdIsInvalid {
            get {
                return ResourceManager.GetString("BeginRequestWhenComponentIdIsInvalid", resourceCulture);
            }
        }
        
        internal static string BeginRequestWhenDisabled {
            get {
                return ResourceManager.GetString("BeginRequestWhenDisabled", resourceCulture);
            }
        }
        
        internal static string ClientBrowser {
            get {
                return ResourceManager.GetString("ClientBrowser", resourceCulture);
            }
        }
        
        internal static string ClientIPAddress {
            get {
                return ResourceManager.GetString("ClientIPAddress", resourceCulture);
            }
        }
        
        internal static string ClientIPAddressAutoCollected {
            get {
                return ResourceManager.GetString("ClientIPAddressAutoCollected", resourceCulture);
            }
        }
        
        internal static string ClientLanguage {
            get {
                return ResourceManager.GetString("ClientLanguage", resourceCulture);
            }
        }
        
        internal static string ClientLanguageAutoCollected {
            get {
                return ResourceManager.GetString("ClientLanguageAutoCollected", resourceCulture);
            }
        }
        
        internal static string ClientOperatingSystem {
            get {
                return ResourceManager.GetString("ClientOperatingSystem", resourceCulture);
            }
        }
        
        internal static string CollectClientIPAddressDisabled {
            get {
                return ResourceManager.GetString("CollectClientIPAddressDisabled", resourceCulture);
            }
        }
        
        internal static string CollectClientIPAddressEnabled {
            get {
                return ResourceManager.GetString("CollectClientIPAddressEnabled", resourceCulture);
            }
        }
        
        internal static string Comma {
            get {
                return ResourceManager.GetString("Comma", resourceCulture);
            }
        }
        
        internal static string ConfigurationCouldNotBeLoaded {
            get {
                return ResourceManager.GetString("ConfigurationCouldNotBeLoaded", resourceCulture);
            }
        }
        
        internal static string DataCenter {
            get {
                return ResourceManager.GetString("DataCenter", resourceCulture);
            }
        }
        
        internal static string DataUploadFailedAndDataCached {
            get {
                return ResourceManager.GetString("DataUploadFailedAndDataCached", resourceCulture);
            }
        }
        
        internal static string DataUploadIntervalInSeconds {
            get {
                return ResourceManager.GetString("DataUploadIntervalInSeconds", resourceCulture);
            }
        }
        
        internal static string DataUploadOnDemand {
            get {
                return ResourceManager.GetString("DataUploadOnDemand", resourceCulture);
            }
        }
        
        internal static string DataUploadSuccess {
            get {
                return ResourceManager.GetString("DataUploadSuccess", resourceCulture);
            }
        }
        
        internal static string DeploymentId {
            get {
                return ResourceManager.GetString("DeploymentId", resourceCulture);
            }
        }
        
        internal static string DeploymentIdAutoCollected {
            get {
                return ResourceManager.GetString("DeploymentIdAutoCollected", resourceCulture);
            }
        }
        
        internal static string InvalidEventName {
            get {
                return ResourceManager.GetString("InvalidEventName", resourceCulture);
            }
        }
        
        internal static string KeyValuePairFormat {
            get {
                return ResourceManager.GetString("KeyValuePairFormat", resourceCulture);
            }
        }
        
        internal static string LogEventWhenComponentIdIsInvalid {
            get {
                return ResourceManager.GetString("LogEventWhenComponentIdIsInvalid", resourceCulture);
            }
        }
        
        internal static string LogEventWhenDisabled {
            get {
                return ResourceManager.GetString("LogEventWhenDisabled", resourceCulture);
            }
        }
        
        internal static string LogEventWithoutProperties {
            get {
                return ResourceManager.GetString("LogEventWithoutProperties", resourceCulture);
            }
        }
        
        internal static string LogEventWithProperties {
            get {
                return ResourceManager.GetString("LogEventWithProperties", resourceCulture);
            }
        }
        
        internal static string RoleInstanceAutoCollected {
            get {
                return ResourceManager.GetString("RoleInstanceAutoCollected", resourceCulture);
            }
        }
        
        internal static string RoleInstanceOrMachineName {
            get {
                return ResourceManager.GetString("RoleInstanceOrMachineName", resourceCulture);
            }
        }
        
        internal static string RoleNameAutoCollected {
            get {
                return ResourceManager.GetString("RoleNameAutoCollected", resourceCulture);
            }
        }
        
        internal static string RoleOrClusterName {
            get {
                return ResourceManager.GetString("RoleOrClusterName", resourceCulture);
            }
        }
        
        internal static string RoleOrClusterType {
            get {
                return ResourceManager.GetString("RoleOrClusterType", resourceCulture);
            }
        }
        
        internal static string ServerAnalyticsDisabled {
            get {
                return ResourceManager.GetString("ServerAnalyticsDisabled", resourceCulture);
            }
        }
        
        internal static string ServerAnalyticsEnabled {
            get {
                return ResourceManager.GetString("ServerAnalyticsEnabled", resourceCulture);
            }
        }
        
        internal static string SessionId {
            get {
                return ResourceManager.GetString("SessionId", resourceCulture);
            }
        }
        
        internal static string StartFailed {
            get {
                return ResourceManager.GetString("StartFailed", resourceCulture);
            }
        }
        
        internal static string StartSuccess {
            get {
                return ResourceManager.GetString("StartSuccess", resourceCulture);
            }
        }
        
        internal static string StartTimedEventWhenComponentIdIsInvalid {
            get {
                return ResourceManager.GetString("StartTimedEventWhenComponentIdIsInvalid", resourceCulture);
            }
        }
        
        internal static string StartTimedEventWhenDisabled {
            get {
                return ResourceManager.GetString("StartTimedEventWhenDisabled", resourceCulture);
            }
        }
        
        internal static string TimedAnalyticsEventCancelledWithoutProperties {
            get {
                return ResourceManager.GetString("TimedAnalyticsEventCancelledWithoutProperties", resourceCulture);
            }
        }
        
        internal static string TimedAnalyticsEventCancelledWithProperties {
            get {
                return ResourceManager.GetString("TimedAnalyticsEventCancelledWithProperties", resourceCulture);
            }
        }
        
        internal static string TimedAnalyticsEventLoggedWithoutProperties {
            get {
                return ResourceManager.GetString("TimedAnalyticsEventLoggedWithoutProperties", resourceCulture);
            }
        }
        
        internal static string TimedAnalyticsEventLoggedWithProperties {
            get {
                return ResourceManager.GetString("TimedAnalyticsEventLoggedWithProperties", resourceCulture);
            }
        }
        
        internal static string TimedAnalyticsEventStartedWithoutProperties {
            get {
                return ResourceManager.GetString("TimedAnalyticsEventStartedWithoutProperties", resourceCulture);
            }
        }
        
        internal static string TimedAnalyticsEventStartedWithProperties {
            get {
                return ResourceManager.GetString("TimedAnalyticsEventStartedWithProperties", resourceCulture);
            }
        }
    }
}
