namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    /// <summary>
    /// Server dimensions class.
    /// </summary>
    internal class ServerDimensions
    {
        private string _dataCenter;
        private string _deploymentId; 
        private string _roleOrClusterName;
        private string _roleOrClusterType;
        private string _roleInstanceOrMachineName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerDimensions"/> class.
        /// </summary>
        public ServerDimensions()
        {
            // Every dimension starts as "Unknown" and, because every setter normalises, can never
            // hold null or "".
            this.DataCenter = "Unknown";
            this.DeploymentId = "Unknown";
            this.RoleOrClusterName = "Unknown";
            this.RoleOrClusterType = "Unknown";
            this.RoleInstanceOrMachineName = "Unknown";
        }

        /// <summary>
        /// Gets or sets data center.
        /// </summary>
        public string DataCenter
        {
            get
            {
                return this._dataCenter;
            }

            set
            {
                // Null or "" becomes "Unknown"; whitespace-only text is kept as is.
                this._dataCenter = GetCorrectValue(value);
            }
        }

        /// <summary>
        /// Gets or sets deployment identifier.
        /// </summary>
        public string DeploymentId
        {
            get
            {
                return this._deploymentId;
            }

            set 
            {
                this._deploymentId = GetCorrectValue(value);
            }
        }

        /// <summary>
        /// Gets or sets role or cluster name.
        /// </summary>
        public string RoleOrClusterName
        {
            get
            {
                return this._roleOrClusterName;
            }

            set
            {
                this._roleOrClusterName = GetCorrectValue(value);
            }
        }

        /// <summary>
        /// Gets or sets role or cluster type.
        /// </summary>
        public string RoleOrClusterType
        {
            get
            {
                return this._roleOrClusterType;
            }

            set
            {
                this._roleOrClusterType = GetCorrectValue(value);
            }
        }

        /// <summary>
        /// Gets or sets role instance or machine name.
        /// </summary>
        public string RoleInstanceOrMachineName
        {
            get
            {
                return this._roleInstanceOrMachineName;
            }

            set
            {
                this._roleInstanceOrMachineName = GetCorrectValue(value);
            }
        }

        /// <summary>
        /// Gets unknown if the value is null or empty. Otherwise, it returns value.
        /// </summary>
        /// <param name="value">Input value.</param>
        /// <returns>Not empty string.</returns>
        private static string GetCorrectValue(string value) 
        {
            // Only null and empty are replaced; "  " passes through unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return "Unknown";
        }
    }
}
