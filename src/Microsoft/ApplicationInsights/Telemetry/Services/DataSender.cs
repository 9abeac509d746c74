namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// This class is responsible for operating background upload thread.
    /// </summary>
    internal class DataSender : IDisposable
    {
        private readonly ISynchronizer synchronizer;
        private readonly IEventStore eventStore;
        private readonly IEventsProcessor eventsProcessor;
        private readonly int uploadIntervalInMilliseconds;
        private readonly Thread thread;
        private readonly AutoResetEvent resetEvent;

        private bool isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSender" /> class.
        /// </summary>
        /// <param name="eventStore">Event store object from which data is taken for upload</param>
        /// <param name="eventsProcessor">Event processor instance which is responsible for uploading data</param>
        /// <param name="uploadIntervalInMilliseconds">Upload cycle frequency</param>
        /// <param name="synchronizer">Synchronizer instance which manages parallel operations</param>
        public DataSender(IEventStore eventStore, IEventsProcessor eventsProcessor, int uploadIntervalInMilliseconds, ISynchronizer synchronizer)
        {
            this.synchronizer = synchronizer;
            this.eventStore = eventStore;
            this.eventsProcessor = eventsProcessor;
            this.eventStore.FlushBatch += this.FlushBatchEventHandler;

            this.uploadIntervalInMilliseconds = uploadIntervalInMilliseconds;
            this.resetEvent = new AutoResetEvent(false);
            // A background thread does not keep the process alive on exit.
            this.thread = new Thread(this.ProcessingThread) { Name = "Application Insights upload thread", IsBackground = true };
            this.thread.Start();
        }

        /// <summary>
        /// Free all the internal resource used.
        /// </summary>
        public void Dispose()
        {
            this.Shutdown(false);
        }

        /// <summary>
        /// Create a default data sender.
        /// </summary>
        /// <param name="eventStore">Store for events to be sent.</param>
        /// <param name="configs">Application Insights Configurations</param>
        /// <returns>Event data sender</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed In AnalyticsCore")]
        internal static IDisposable Create(IEventStore eventStore, Configurations configs)
        {
            if (configs.IsDeveloperMode)
            {
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.DataUploadOnDemand);
            }

            // Seconds to milliseconds; for example 2.5 seconds becomes 2500.
            int uploadInterval = (int)(1000d * configs.DataUploadIntervalInSeconds);

            var synchronizer = new Synchronizer(configs.ApplicationInsightsId);
            // The cache folder is per application id and per user, matching the mutex name, so
            // processes that share a folder also share a lock.
            var fileManager = new FileManager(FileManager.GetCacheDirectoryPath(synchronizer.GetUniqueStringForSynchronization()));
            var eventsProcessor = new EventsProcessor(configs, fileManager);

            return new DataSender(eventStore, eventsProcessor, uploadInterval, synchronizer);
        }

        /// <summary>
        /// Shutdown all the operations performed by data sender.
        /// </summary>
        /// <param name="testMode">Will be true if calling from unit test</param>
        internal void Shutdown(bool testMode)
        {
            // Order matters: the handler is detached before the last events are saved, so a late
            // flush cannot signal a handle that is about to close.
            this.synchronizer.Dispose();
            this.eventStore.FlushBatch -= this.FlushBatchEventHandler;
            // Events not yet uploaded are written to the cache folder so another process or a
            // later run can send them.
            this.eventsProcessor.SaveToFile(this.eventStore.GetEvents());
            this.eventsProcessor.Dispose();
            this.isDisposed = true;
            // Wakes the upload thread so it sees isDisposed and leaves its loop.
            this.resetEvent.Set();

            // Only tests wait for the thread; otherwise the handle is closed right away and the
            // thread exits through the ObjectDisposedException path.
            if (testMode)
            {
                this.thread.Join();
            }

            this.resetEvent.Close();
        }

        private void FlushBatchEventHandler(object sender, EventArgs args)
        {
            this.resetEvent.Set();
        }

        private void ProcessingThread()
        {
            while (!this.isDisposed)
            {
                try
                {
                    // Blocks until a flush is signalled or the interval elapses, so a flush
                    // request uploads early instead of waiting a full cycle.
                    this.resetEvent.WaitOne(this.uploadIntervalInMilliseconds);

                    // The current session's events are read on every wake-up, including the final
                    // one after Shutdown sets the event.
                    var events = this.eventStore.GetEvents();

                    // If there are events in current session, serialize and upload them.
                    if (events.Count() > 0)
                    {
                        this.eventsProcessor.SerializeAndUpload(events);
                    }

                    // Try to upload unsent items. If Lock succeeds, upload all the files.
                    if (this.synchronizer.TryLock())
                    {
                        try
                        {
                            this.eventsProcessor.UploadFiles();
                        }
                        finally
                        {
                            // Release runs in finally so a failing upload never leaves the
                            // per-user lock held for other processes.
                            this.synchronizer.Release();
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
            }
        }
    }
}
