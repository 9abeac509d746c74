namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;

    /// <summary>
    /// Configuration settings of the SDK.
    /// </summary>
    internal class Configurations
    {
        /// <summary>
        /// Bounds that the DataUploadIntervalInSeconds setter clamps to.
        /// </summary>
        private const double MinimumDataUploadIntervalInSeconds = 0.1;
        private const double MaximumDataUploadIntervalInSeconds = 1800;

        private double _dataUploadIntervalInSeconds;
        private string _applicationInsightsId;

        /// <summary>
        /// Initializes a new instance of the <see cref="Configurations"/> class.
        /// </summary>
        public Configurations()
        {
            // This goes through the setter, so any default is clamped as well.
            this.DataUploadIntervalInSeconds = 60;
            this.Enabled = true;
            this.AutoFillClientPropertiesFromRequest = true;
            this.CollectClientIPAddress = true;
            // Post sends to the developer-mode endpoint instead whenever IsDeveloperMode is true.
            this.DataCollectionUri = new Uri("https://dc.services.visualstudio.com/stats");
            this.DeveloperModeDataCollectionUri = new Uri("https://f5.services.visualstudio.com/stats");
            this.IsDeveloperMode = false;
            this.CollectMachineName = false;
            this.CollectUserName = false;
        }

        /// <summary>
        /// Gets or sets the application insights id.
        /// </summary>
        public string ApplicationInsightsId
        {
            get { return this._applicationInsightsId; }
            set 
            { 
                // Blank values are ignored rather than stored. The id starts as null and, once
                // set, can be replaced but not cleared.
                if (!value.IsNullOrWhitespace())
                {
                    this._applicationInsightsId = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SDK is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if SDK is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data upload interval in seconds.
        /// </summary>
        /// <remarks>
        /// Allowed range is [0.1, 1800]. 
        /// If a value outside this range is provided, a value within this range is silently substituted.
        /// </remarks>
        public double DataUploadIntervalInSeconds
        {
            get
            {
                return _dataUploadIntervalInSeconds;
            }

            set
            {
                // Examples: 0 becomes 0.1 and 3600 becomes 1800, each with a warning. NaN fails
                // both comparisons and is stored unchanged.
                if (value < MinimumDataUploadIntervalInSeconds)
                {
                    Logger.Instance.TraceWarning("Data upload interval {0} seconds is less than allowed minimum of {1} seconds. Setting it to allowed minimum.",
                        value, MinimumDataUploadIntervalInSeconds);
                    _dataUploadIntervalInSeconds = MinimumDataUploadIntervalInSeconds;
                }
                else if (value > MaximumDataUploadIntervalInSeconds)
                {
                    Logger.Instance.TraceWarning("Data upload interval {0} seconds is more than allowed maximum of {1} seconds. Setting it to allowed maximum.",
                       value, MaximumDataUploadIntervalInSeconds);
                    _dataUploadIntervalInSeconds = MaximumDataUploadIntervalInSeconds;
                }
                else
                {
                    _dataUploadIntervalInSeconds = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the client properties are to auto filled from request headers.
        /// </summary>
        /// <remarks>
        /// This is true by default and will set the client properties if they are sent as request header.
        /// This can be set to <c>false</c> to avoid the properties being auto-filled.
        /// </remarks>
        public bool AutoFillClientPropertiesFromRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the caller's IP address has to be captured.
        /// </summary>
        public bool CollectClientIPAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the collector Uri.
        /// </summary>
        public Uri DataCollectionUri
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the developer mode collector Uri.
        /// </summary>
        public Uri DeveloperModeDataCollectionUri
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user name is collected.
        /// </summary>
        public bool CollectUserName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the machine name is collected.
        /// </summary>
        public bool CollectMachineName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to start SDK in developer mode.
        /// </summary>
        public bool IsDeveloperMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether Application Insights id is valid.
        /// </summary>
        public bool IsApplicationInsightsIdValid
        {
            get
            {
                return ValidateApplicationInsightsId(this.ApplicationInsightsId);                
            }
        }

       /// <summary>
        /// Validates Application insights id.
        /// </summary>
        /// <param name="applicationInsightsId">Application insights id</param>
        /// <returns>true if [is insights id valid]</returns>
        public static bool ValidateApplicationInsightsId(string applicationInsightsId)
        {
            // Blank ids are rejected, and so is the empty GUID in its default text form.
            return !applicationInsightsId.IsNullOrWhitespace() && !applicationInsightsId.Equals(Guid.Empty.ToString());
        }

        /// <summary>
        /// Both conditions are needed. A valid id with Enabled false, or Enabled with no valid id,
        /// gives false.
        /// </summary>
        public bool IsStartedAndEnabled()
        {
            return this.IsApplicationInsightsIdValid && this.Enabled;
        }

    }
}
