namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;

    /// <summary>
    /// Joins the parts of the library: the settings, read from ApplicationInsights.config when
    /// the core starts and again whenever the file changes, the server dimensions, the event
    /// store with its upload thread, and the request context.
    /// </summary>
    internal class AnalyticsCore : IDisposable
    {
        public const string ConfigurationFileName = "ApplicationInsights.config";

        private readonly object _lock = new object();
        private readonly IConfigurationWatcher _configurationWatcher;
        private DataSender _dataSender;

        public AnalyticsCore(IEventStore eventStore, IRequestContextStore requestContextStore, IConfigurationWatcher configurationWatcher)
        {
            this.Configurations = new Configurations();
            this.ServerDimensions = new ServerDimensions();
            this.EventStore = eventStore;
            this.RequestContextStore = requestContextStore;
            this._configurationWatcher = configurationWatcher;
            this._configurationWatcher.OnConfigurationChanged += this.OnConfigurationChanged;
        }

        public Configurations Configurations { get; private set; }

        public ServerDimensions ServerDimensions { get; private set; }

        public IEventStore EventStore { get; private set; }

        public IRequestContextStore RequestContextStore { get; private set; }

        /// <summary>
        /// A core whose settings file lies in the application's base directory.
        /// </summary>
        public static AnalyticsCore Create()
        {
            return Create(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static AnalyticsCore Create(string configurationDirectory)
        {
            return new AnalyticsCore(new EventStore(), new RequestContextStore(), new ConfigurationWatcher(configurationDirectory, ConfigurationFileName));
        }

        /// <summary>
        /// The request of the current logical call; one is begun when there is none.
        /// </summary>
        public IAnalyticsRequest CurrentRequest
        {
            get
            {
                NaturalDimensions naturalDimensions = this.RequestContextStore.GetRequestContext();
                return naturalDimensions == null ? this.BeginRequest() : new AnalyticsRequest(this, naturalDimensions);
            }
        }

        /// <summary>
        /// Reads the settings, takes the id (a blank one keeps the id of the settings) and starts
        /// the upload thread.
        /// </summary>
        public void Start(string applicationInsightsId)
        {
            lock (this._lock)
            {
                this.ReadConfigurations(applicationInsightsId);

                if (!this.Configurations.IsApplicationInsightsIdValid)
                {
                    DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.StartFailed, applicationInsightsId);
                    return;
                }

                this.RestartDataSender();
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.StartSuccess, this.Configurations.ApplicationInsightsId);
            }
        }

        /// <summary>
        /// A new request context, its client properties filled from the HTTP request where there
        /// is one.
        /// </summary>
        public IAnalyticsRequest BeginRequest()
        {
            NaturalDimensions naturalDimensions = this.RequestContextStore.CreateNewRequestContext();
            AutoDataCollector.PopulateClientProperties(this.Configurations, naturalDimensions);

            if (!this.Configurations.Enabled)
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.BeginRequestWhenDisabled);
            }
            else if (!this.Configurations.IsApplicationInsightsIdValid)
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.BeginRequestWhenComponentIdIsInvalid);
            }
            else
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.BeginRequestSuccess);
            }

            return new AnalyticsRequest(this, naturalDimensions);
        }

        /// <summary>
        /// Stops watching the settings and stops the upload thread, which caches the events not
        /// yet sent; with testMode the thread is joined.
        /// </summary>
        public void Shutdown(bool testMode)
        {
            lock (this._lock)
            {
                this._configurationWatcher.OnConfigurationChanged -= this.OnConfigurationChanged;
                (this._configurationWatcher as IDisposable)?.Dispose();

                if (this._dataSender != null)
                {
                    this._dataSender.Shutdown(testMode);
                    this._dataSender = null;
                }
            }
        }

        public void Dispose()
        {
            this.Shutdown(false);
        }

        /// <summary>
        /// A started core takes the new settings with a new upload thread; the id is kept.
        /// </summary>
        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            lock (this._lock)
            {
                this.ReadConfigurations(this.Configurations.ApplicationInsightsId);

                if (this._dataSender != null)
                {
                    this.RestartDataSender();
                }
            }
        }

        /// <summary>
        /// The settings of the file over the current ones, then the id (a blank one is ignored).
        /// </summary>
        private void ReadConfigurations(string applicationInsightsId)
        {
            this.Configurations = this._configurationWatcher.GetConfigurations(this.Configurations);
            this.Configurations.ApplicationInsightsId = applicationInsightsId;
        }

        private void RestartDataSender()
        {
            if (this._dataSender != null)
            {
                this._dataSender.Shutdown(false);
            }

            this._dataSender = (DataSender)DataSender.Create(this.EventStore, this.Configurations);
        }
    }
}
