/*
 * Turns batches of AnalyticsEvent into form-encoded JSON request bodies and posts them to the
 * collector, falling back to files on disk when posting fails. SerializeAndUpload converts events
 * to beacons, splits them into groups of 500 and posts each group through the retryer. A failed
 * group is written to a file while fewer than 600 files exist. SaveToFile writes all events as one
 * body without posting, and UploadFiles later posts each saved file and deletes it after a
 * successful post. The formatters, HTTP handler and retryer can be injected through the protected
 * constructor, and the formatters are disposed with this object.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Serializes the event and uploads to data collection service.
    /// </summary>
    internal class EventsProcessor : IEventsProcessor, IDisposable
    {
        /// <summary>
        /// Compared with IFileManager.FileCount before a failed batch is written; once 600 files
        /// exist, the body is not kept.
        /// </summary>
        private const int NumberOfFilesThreshold = 600;  // approximately 1 hour for default data size and upload interval
        private readonly ActionRetryer _actionRetryer;
        private readonly Configurations _configurations;
        private readonly IFileManager _fileManager;
        private readonly IHttpRequestHandler _httpRequestHandler;
        private readonly IEventDataFormatter<RequestPayload> _payloadFormatter;
        private readonly IEventDataFormatter<Data> _dataFormatter;
        /// <summary>
        /// Never assigned elsewhere, so every post sends an Authorization header set to an empty
        /// string.
        /// </summary>
        private readonly string _authorizationHeader = string.Empty;
        /// <summary>
        /// _currentTime and _eventCount form the 20-minute window that TraceEventCount logs and
        /// then resets.
        /// </summary>
        private DateTime _currentTime;
        private int _eventCount;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Disposed in EventsProcessor")]
        public EventsProcessor(Configurations configurations, IFileManager fileManager)
            : this(new EventDataFormatter<RequestPayload>(), new EventDataFormatter<Data>(), new HttpRequestHandler(), new NetworkActionRetryer(new ExponentialRetryStrategy()), configurations, fileManager)
        {
        }

        /// <summary>
        /// Lets another formatter, request handler or retryer be supplied. The public constructor
        /// passes the defaults, with an ExponentialRetryStrategy.
        /// </summary>
        protected EventsProcessor(IEventDataFormatter<RequestPayload> payloadFormatter, IEventDataFormatter<Data> dataFormatter, IHttpRequestHandler httpRequestHandler, ActionRetryer actionRetryer, Configurations configurations, IFileManager fileManager)
        {
            this._payloadFormatter = payloadFormatter;
            this._dataFormatter = dataFormatter;
            this._httpRequestHandler = httpRequestHandler;
            this._actionRetryer = actionRetryer;
            this._configurations = configurations;
            this._fileManager = fileManager;
            this._currentTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Serializes the events to JSON and uploads them to Data Collection Service.
        /// </summary>
        /// <param name="events">Analytics events to be uploaded.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "its a worker method and should handle all exception")]
        public void SerializeAndUpload(IEnumerable<AnalyticsEvent> events)
        {
            try
            {
                // Null input is ignored. Any exception, including one rethrown after a batch was
                // cached, is only logged here.
                if (events != null)
                {
                    this.UploadAnalyticsEvents(events);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.TraceError("Exception in SerializeAndUpload: {0}", exception);
            }
        }

        /// <summary>
        /// Serializes the events to JSON and save them to disk.
        /// </summary>
        /// <param name="events">Analytics events to be saved.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "its a worker method and should handle all exception")]
        public void SaveToFile(IEnumerable<AnalyticsEvent> events)
        {
            try
            {
                var beaconList = this.ConvertEventsToBeacons(events);
                // All beacons go into one body. An empty event list yields null, and no file is
                // written.
                var webRequestBody = this.GetWebRequestBody(beaconList, 0, beaconList.Count);
                if (webRequestBody != null)
                {
                    this.WriteIntoFile(webRequestBody);
                }
            }
            catch (Exception exception)
            {
                Logger.Instance.TraceError("Exception in SaveToFile: {0}", exception);
            }
        }

        /// <summary>
        /// Uploads all the files saved on disk.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "File related exception in while uploading should not affect uploading subsequent files.")]
        public void UploadFiles()
        {
            string[] fileNames = this._fileManager.GetFileNames();

            foreach (string fileName in fileNames)
            {
                try
                {
                    this.UploadFile(fileName);
                }
                catch (Exception exception)
                {
                    // Continue uploading all files if uploading of this file failed because of certain error codes or no connectivity, otherwise abort uploading.
                    if (FatalExceptionHandler.IsFatalForContinuingFileUpload(exception))
                    {
                        // Files not yet reached stay on disk for a later UploadFiles call, as do
                        // files whose upload threw a non-fatal error.
                        Logger.Instance.TraceError("Uploading files aborted. Further files in this sequence will be tried for uploading during next upload sequence. Exception: {0}", exception);
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the two formatters are disposed here.
                this._payloadFormatter.Dispose();
                this._dataFormatter.Dispose();
            }
        }

        /// <summary>
        /// Uploads the specified file.
        /// </summary>
        /// <param name="analyticsDataFile">File name.</param>
        private void UploadFile(string analyticsDataFile)
        {
            string webRequestBody = this.ReadFile(analyticsDataFile);

            // A read failure was already logged by ReadFile; the file is left in place for the
            // next pass.
            if (webRequestBody == null)
            {
                return;
            }

            // If ExecuteWithRetry throws, DeleteFile is skipped and the file stays for the next
            // pass, so deletion follows only a post that returned.
            this._actionRetryer.ExecuteWithRetry(() => this.Post(webRequestBody));
            this.DeleteFile(analyticsDataFile);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception in reading a file should not affect uploading other files.")]
        private string ReadFile(string fileName)
        {
            try
            {
                return this._fileManager.ReadFile(fileName);
            }
            catch (Exception exception)
            {
                Logger.Instance.TraceError("Exception in ReadFile {0}. This file will be tried for uploading during next upload sequence. Exception: {1}", fileName, exception);
            }

            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception in deleting a file should not affect uploading other files.")]
        private void DeleteFile(string fileName)
        {
            try
            {
                this._fileManager.DeleteFile(fileName);
            }
            catch (Exception exception)
            {
                Logger.Instance.TraceError("Exception in DeleteFile {0}: {1}", fileName, exception);
            }
        }

        /// <summary>
        /// Tracks count of sent events, and logs the count and the interval every 20 mins.
        /// </summary>
        /// <param name="count">Count of sent events.</param>
        private void TraceEventCount(int count)
        {
            this._eventCount += count;
            // Logs once more than 20 minutes have passed since the window opened, then starts a
            // new window. The check runs only when events are counted, so a quiet period is
            // reported with the next upload.
            if (DateTime.UtcNow.CompareTo(this._currentTime.AddMinutes(20)) > 0)
            {
                Logger.Instance.TraceInformation("Total {0} events sent between {1} - {2}.", this._eventCount, this._currentTime, DateTime.UtcNow);
                this._eventCount = 0;
                this._currentTime = DateTime.UtcNow;
            }
        }

        private void UploadAnalyticsEvents(IEnumerable<AnalyticsEvent> events)
        {
            const int BatchCount = 500;
            var beaconList = this.ConvertEventsToBeacons(events);

            // Steps in fixed groups of 500; the last call may ask for more beacons than remain.
            for (int index = 0, count = beaconList.Count; index < count; index += BatchCount)
            {
                // A batch that throws ends this loop, so later batches from the same call are
                // neither posted nor written to disk.
                this.UploadAnalyticsEvents(beaconList, index, BatchCount);
            }
        }

        private void UploadAnalyticsEvents(List<Beacon> beaconList, int index, int count)
        {
            string webRequestBody = null;
            try
            {
                webRequestBody = this.GetWebRequestBody(beaconList, index, count);
                if (webRequestBody != null)
                {
                    this._actionRetryer.ExecuteWithRetry(() => this.Post(webRequestBody));
                    if (!this._configurations.IsDeveloperMode)
                    {
                        DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.DataUploadSuccess);
                    }
                }
            }
            catch (Exception)
            {
                // webRequestBody is still null if the failure happened before a body was built,
                // and WriteIntoFile then writes nothing.
                if (this._fileManager.FileCount < NumberOfFilesThreshold)
                {
                    // It was decided that we would rather lose events than try to cache them in-memory for an indefinite amount of time.
                    this.WriteIntoFile(webRequestBody);
                }

                // Rethrown even after caching, so SerializeAndUpload logs the failure.
                throw;
            }
        }

        private string GetWebRequestBody(List<Beacon> beacons, int index, int count)
        {
            if (null != beacons && beacons.Count > 0)
            {
                // Counts only the beacons this batch holds. For example, with 1,200 beacons and
                // index 1,000, Math.Min(500, 200) gives 200.
                this.TraceEventCount(Math.Min(count, beacons.Count - index));
                string serializedData = this.Serialize(beacons, index, count);

                // The JSON becomes the URL-encoded form value sent as the request body.
                return this._httpRequestHandler.ConvertToDataCollectionServerFormat(serializedData);
            }

            return null;
        }

        private void WriteIntoFile(string webRequestBody)
        {
            if (webRequestBody != null)
            {
                // A unique name per body keeps each cached batch in its own file, so UploadFiles
                // posts them separately.
                string fileName = this._fileManager.GetUniqueFileName();
                this._fileManager.WriteFile(fileName, webRequestBody);
                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.DataUploadFailedAndDataCached);
            }
        }

        private List<Beacon> ConvertEventsToBeacons(IEnumerable<AnalyticsEvent> events)
        {
            // Each event's own BeaconData object is reused: its Data member is overwritten with
            // the event's serialized data before it is added.
            var beaconList = new List<Beacon>(1000);

            foreach (var evnt in events)
            {
                evnt.BeaconData.Data = this._dataFormatter.Serialize(evnt.Data);
                beaconList.Add(evnt.BeaconData);
            }

            return beaconList;
        }

        private string Serialize(List<Beacon> beacons, int index, int count)
        {
            string serializedData = string.Empty;

            if (null != beacons && beacons.Count > 0)
            {
                // Skip and Take are deferred, so the slice is enumerated only when the payload
                // formatter serializes Beacons.
                var beaconsData = beacons.Skip(index).Take(count);
                var payload = new RequestPayload
                {
                    Beacons = beaconsData,
                    MoreData = false,
                    SequenceId = 1,
                    SessionId = Guid.NewGuid().ToString(),
                    TimeStampInUtc = beacons[0].EventTimeInUtc,  // This should be upload time, which is same as the first event time in this design.
                    IsDeveloperData = this._configurations.IsDeveloperMode,
                    DevName = this._configurations.CollectUserName ? Environment.UserName : string.Empty,
                    DevMachine = this._configurations.CollectMachineName ? Environment.MachineName : string.Empty
                };

                // A SerializationException gives an empty string here. That string is still
                // form-encoded and posted as "sessionData=".
                serializedData = this._payloadFormatter.Serialize(payload);
            }

            return serializedData;
        }

        private void Post(string requestPayload)
        {
            Logger.Instance.TraceVerbose(requestPayload);

            // Developer mode switches the target to DeveloperModeDataCollectionUri; otherwise
            // DataCollectionUri is used.
            var collectorUri = this._configurations.IsDeveloperMode ? this._configurations.DeveloperModeDataCollectionUri : this._configurations.DataCollectionUri;
            var webRequest = this._httpRequestHandler.FireHttpPostRequest(collectorUri, requestPayload, this._authorizationHeader);
            // Reading the response completes the request. An HTTP error status surfaces as a
            // WebException, which propagates to the retryer.
            this._httpRequestHandler.GetResponse(webRequest);
        }
    }
}
