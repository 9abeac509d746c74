namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using Microsoft.ApplicationInsights.Telemetry.Services.Platform;

    /// <summary>
    /// - Helper class to assist with configurations and 
    /// - holds core assembly used to initialize, operate and dispose analytics.
    /// </summary>
    public static class ServerAnalytics
    {
        #region Fields
        private static IPlatformAppDomain _platformAppDomain;
        private static AnalyticsCore _analyticsCore;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes static members of the ServerAnalytics class.
        /// </summary>
        static ServerAnalytics()
        {
            // Set through the property so the shutdown handler is attached.
            PlatformAppDomain = new PlatformAppDomain();
            _analyticsCore = AnalyticsCore.Create();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// AnalyticsManager entry point.
        /// </summary>
        /// <param name="applicationInsightsId">ApplicationInsightsId to which data will be pumped to.
        /// Eg: "00000000-0000-0000-0000-000000000000".
        /// </param>
        public static void Start(string applicationInsightsId)
        {
            _analyticsCore.Start(applicationInsightsId);
        }

        /// <summary>
        /// Gets the current server side request.
        /// </summary>
        public static IAnalyticsRequest CurrentRequest
        {
            get
            {
                return _analyticsCore.CurrentRequest;
            }
        }

        /// <summary>
        /// Calls when a new request have arrived and the telemetry rely on server library.
        /// </summary>
        /// <returns>An IAnalyticsRequest object with all the request information.</returns>
        public static IAnalyticsRequest BeginRequest()
        {
            return _analyticsCore.BeginRequest();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the data center the server is running in.
        /// </summary>
        public static string DataCenter
        {
            get
            {
                return ServerDimensions.DataCenter;
            }

            // Each setter changes the shared configuration or dimensions, then writes a debugger
            // message with the new value.
            set
            {
                ServerDimensions.DataCenter = value;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.DataCenter, value);
            }
        }

        /// <summary>
        /// Gets or sets the deployment identifier of the running service.
        /// </summary>
        public static string DeploymentId
        {
            get
            {
                return ServerDimensions.DeploymentId;
            }

            set
            {
                ServerDimensions.DeploymentId = value;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.DeploymentId, value);
            }
        }

        /// <summary>
        /// Gets or sets a cluster or role name.
        /// </summary>
        public static string RoleOrClusterName
        {
            get
            {
                return ServerDimensions.RoleOrClusterName;
            }

            set
            {
                ServerDimensions.RoleOrClusterName = value;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.RoleOrClusterName, value);
            }
        }

        /// <summary>
        /// Gets or sets a cluster or role type.
        /// </summary>
        public static string RoleOrClusterType
        {
            get
            {
                return ServerDimensions.RoleOrClusterType;
            }

            set
            {
                ServerDimensions.RoleOrClusterType = value;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.RoleOrClusterType, value);
            }
        }

        /// <summary>
        /// Gets or sets the role insatnce identifier of the running service instance.
        /// </summary>
        public static string RoleInstanceOrMachineName
        {
            get
            {
                return ServerDimensions.RoleInstanceOrMachineName;
            }

            set
            {
                ServerDimensions.RoleInstanceOrMachineName = value;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.RoleInstanceOrMachineName, value);
            }
        }

        /// <summary>
        /// Gets the ApplicationInsightsId.
        /// </summary>
        public static string ApplicationInsightsId
        {
            get
            {
                return Configurations.ApplicationInsightsId;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data collection is currently enabled.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                return Configurations.Enabled;
            }

            set
            {
                Configurations.Enabled = value;
                DebuggerLogger.Instance.LogDebugMessage(value ? DebugOutputFormatStrings.ServerAnalyticsEnabled : DebugOutputFormatStrings.ServerAnalyticsDisabled);
            }
        }

        /// <summary>
        /// Gets or sets the data upload interval in seconds.
        /// </summary>
        public static double DataUploadIntervalInSeconds
        {
            get
            {
                return Configurations.DataUploadIntervalInSeconds;
            }

            set
            {
                Configurations.DataUploadIntervalInSeconds = value;
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.DataUploadIntervalInSeconds, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to collect client data like client country, 
        /// client browser, client OS, client device, client city etc. from http request 
        /// whenever possible. True if client data is to be collected from http request, false otherwise.
        /// </summary>        
        public static bool AutoFillClientPropertiesFromRequest
        {
            get
            {
                return Configurations.AutoFillClientPropertiesFromRequest;
            }

            set
            {
                Configurations.AutoFillClientPropertiesFromRequest = value;
                DebuggerLogger.Instance.LogDebugMessage(value ? DebugOutputFormatStrings.AutoFillClientPropertiesFromRequestEnabled : DebugOutputFormatStrings.AutoFillClientPropertiesFromRequestDisabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to collect client ip address from http request 
        /// whenever possible. True if client IP address is to be collected from http request, false otherwise.
        /// </summary>        
        public static bool CollectClientIPAddress
        {
            get
            {
                return Configurations.CollectClientIPAddress;
            }

            set
            {
                Configurations.CollectClientIPAddress = value;
                DebuggerLogger.Instance.LogDebugMessage(value ? DebugOutputFormatStrings.CollectClientIPAddressEnabled : DebugOutputFormatStrings.CollectClientIPAddressDisabled);
            }
        }
        #endregion

        #region Internal
        internal static Configurations Configurations
        {
            get { return _analyticsCore.Configurations; }
        }

        internal static ServerDimensions ServerDimensions
        {
            get { return _analyticsCore.ServerDimensions; }
        }

        internal static IPlatformAppDomain PlatformAppDomain
        {
            get
            {
                return _platformAppDomain;
            }

            // The old domain's handler is detached first so a replaced domain cannot dispose the
            // core.
            set
            {
                if (_platformAppDomain != null)
                {
                    _platformAppDomain.ShuttingDown -= OnShuttingDown;
                }

                _platformAppDomain = value;

                if (_platformAppDomain != null)
                {
                    _platformAppDomain.ShuttingDown += OnShuttingDown;
                }
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Shuts down the current core and installs the given one, or a new one if none is given;
        /// called with true so the old upload thread is joined.
        /// </summary>
        internal static void Reset(AnalyticsCore analyticsCore = null)
        {
            if (_analyticsCore != null)
            {
                _analyticsCore.Shutdown(true);
            }

            if (analyticsCore == null)
            {
                analyticsCore = AnalyticsCore.Create();
            }

            _analyticsCore = analyticsCore;
        }

        /// <summary>
        /// Disposes the core when the domain shuts down, then clears the domain, which also
        /// detaches this handler.
        /// </summary>
        private static void OnShuttingDown(object sender, EventArgs e)
        {
            if (_analyticsCore != null)
            {
                _analyticsCore.Dispose();
            }

            // Uses the property so the handler is removed from the old domain.
            PlatformAppDomain = null;
        }
        #endregion
    }
}
