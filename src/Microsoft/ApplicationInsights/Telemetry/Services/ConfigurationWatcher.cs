/*
 * Watches one configuration file in a directory and raises OnConfigurationChanged from a
 * thread-pool thread when that file is written or renamed. GetConfigurations rereads the file on
 * demand, takes the ServerAnalytics section of the active profile, and passes it with the given
 * defaults through MonitoringSettingsReader to ConfigurationsReader. Dispose and the queued change
 * callback share a lock and the _isDisposed flag, so the event is not raised once disposal has
 * finished. Read failures are logged, and the settings text is then null rather than an exception.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.IO;
    using System.Threading;

    internal class ConfigurationWatcher : IConfigurationWatcher, IDisposable
    {
        private readonly string _path;

        private readonly string _configFileName;

        /// <summary>
        /// Stays null when the constructor catches an ArgumentException, for example for a
        /// directory that does not exist; Dispose checks for this.
        /// </summary>
        private readonly FileSystemWatcher _fileSystemWatcher;

        /// <summary>
        /// Taken by Dispose and by every queued change callback, so a callback sees _isDisposed
        /// either before or after disposal and never in between.
        /// </summary>
        private readonly object _disposeLock = new object();

        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationWatcher"/> class.
        /// </summary>
        /// <param name="path">Path of configuration material.</param>
        /// <param name="configFileName">Configuration file name.</param>
        public ConfigurationWatcher(string path, string configFileName)
        {
            this._path = path;
            this._configFileName = configFileName;

            // Only an ArgumentException is caught; it is logged, and the object then watches
            // nothing and never raises OnConfigurationChanged.
            try
            {
                this._fileSystemWatcher = new FileSystemWatcher(path, configFileName);
                // Watching both FileName and LastWrite lets in-place edits (Changed) and
                // replace-by-rename saves (Renamed) reach OnChanged.
                this._fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
                this._fileSystemWatcher.Changed += this.OnChanged;
                this._fileSystemWatcher.Renamed += this.OnChanged;
                // Set after both handlers are attached, so watching starts with its handlers
                // already in place.
                this._fileSystemWatcher.EnableRaisingEvents = true;
            }
            catch (ArgumentException e)
            {
                Logger.Instance.TraceError("Unable to start configuration watcher. {0}", e);
            }
        }

        /// <summary>
        /// Event launched when ApplicationInsights.config file is updated.
        /// </summary>
        public event EventHandler OnConfigurationChanged;

        /// <summary>
        /// Read and attempt to parse updated configurations.
        /// </summary>
        /// <param name="defaultConfigurations"> Default configuration. This values will be used for initial settings and to complete missing settings.</param>
        /// <returns>Configuration object if configuration was parsed otherwise null.</returns>
        public Configurations GetConfigurations(Configurations defaultConfigurations)
        {
            // May be null when the file is missing, unreadable or has no ServerAnalytics section;
            // MonitoringSettingsReader then finds no nodes and returns null for every setting.
            string settings = this.ReadConfigurationFile();
            MonitoringSettingsReader reader = new MonitoringSettingsReader(settings); 
            Configurations configurations = ConfigurationsReader.GetConfigurationsFromReader(reader, defaultConfigurations);

            return configurations;
        }

        /// <summary>
        /// Dispose watcher.
        /// </summary>
        public void Dispose()
        {
            // Returns without doing anything when the watcher never started or has already been
            // disposed.
            if (!this._isDisposed && this._fileSystemWatcher != null)
            {
                lock (this._disposeLock)
                {
                    this._fileSystemWatcher.Changed -= this.OnChanged;
                    this._fileSystemWatcher.Renamed -= this.OnChanged;
                    this._fileSystemWatcher.Dispose();
                    this._isDisposed = true;

                }
            }
        }

        /// <summary>
        /// Read the configuration file related to ApplicationInsights.ServerAnalytics.
        /// This methods read any profiles that start with the token ApplicationInsights.ServerAnalytics
        /// </summary>
        /// <returns>File material.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
         "CA1031:DoNotCatchGeneralExceptionTypes", 
         Justification = "By designe it should not throw and return null")]
        private string ReadConfigurationFile()
        {
            string settings = null;
            try
            {
                // The same directory and file name are given to the FileSystemWatcher in the
                // constructor.
                string fullPath = Path.Combine(this._path, this._configFileName);

                MonitoringConfigurationProfile profileConfig = MonitoringConfigurationProfile.LoadConfigurationFile(fullPath);
                if (profileConfig != null)
                {
                    DebuggerLogger.Instance.LogDebugMessage(
                        DebugOutputFormatStrings.ActiveProfile,
                        profileConfig.GetActiveProfileValue());

                    // Takes the ServerAnalytics configuration from the loaded profile; when that
                    // is null, the full path is logged below.
                    settings = profileConfig.GetConfiguration(MonitoringPlugin.ServerAnalytics);
                
                    if (settings == null)
                    {
                        DebuggerLogger.Instance.LogDebugMessage(
                            DebugOutputFormatStrings.ConfigurationCouldNotBeLoaded,
                            fullPath);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception, including one from loading the profile, is logged here and ends
                // with a null return.
                Logger.Instance.TraceError("Unable to read configuration file {0}. {1}", this._configFileName, exception);
            }

            return settings;
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // This first check skips queuing once disposed; the check inside the lock catches a
            // Dispose that runs after queuing.
            if (!this._isDisposed)
            {
                // Subscribers run on a thread-pool thread, not on the watcher's own callback
                // thread.
                ThreadPool.QueueUserWorkItem(
                    s =>
                        {
                            // To avoid raising the event after disposing.
                            lock (this._disposeLock)
                            {
                                if (!this._isDisposed)
                                {
                                    // The null-conditional call skips the invoke when nothing has
                                    // subscribed.
                                    this.OnConfigurationChanged?.Invoke(sender, e);
                                }
                            }
                        },
                    e);
            }
        }
    }
}
