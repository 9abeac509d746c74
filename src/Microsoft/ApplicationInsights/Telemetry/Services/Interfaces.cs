namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Trace output of the library, at the usual levels.
    /// </summary>
    internal interface ILogger
    {
        bool IsInformationTracingOn { get; }

        void TraceCritical(string traceMessage);

        void TraceCritical(string format, params object[] args);

        void TraceError(string traceMessage);

        void TraceError(string format, params object[] args);

        void TraceWarning(string traceMessage);

        void TraceWarning(string format, params object[] args);

        void TraceInformation(string traceMessage);

        void TraceInformation(string format, params object[] args);

        void TraceVerbose(string traceMessage);

        void TraceVerbose(string format, params object[] args);
    }

    /// <summary>
    /// Messages for a developer who watches the process in a debugger.
    /// </summary>
    internal interface IDebuggerLogger
    {
        void LogDebugMessage(string message);

        void LogDebugMessage(string message, params object[] args);

        string GetDebugMessageFromDictionary(IEnumerable<KeyValuePair<string, object>> dictionary);
    }

    /// <summary>
    /// Holds the events waiting for upload and asks for an early upload when a batch is full.
    /// </summary>
    internal interface IEventStore
    {
        event EventHandler FlushBatch;

        void AddEvent(AnalyticsEvent analyticsEvent);

        IEnumerable<AnalyticsEvent> GetEvents();
    }

    /// <summary>
    /// Uploads events, caches what could not be sent and uploads the cache later.
    /// </summary>
    internal interface IEventsProcessor : IDisposable
    {
        void SerializeAndUpload(IEnumerable<AnalyticsEvent> events);

        void SaveToFile(IEnumerable<AnalyticsEvent> events);

        void UploadFiles();
    }

    /// <summary>
    /// The files of the upload cache.
    /// </summary>
    internal interface IFileManager
    {
        int FileCount { get; }

        string GetUniqueFileName();

        string[] GetFileNames();

        void WriteFile(string name, string data);

        string ReadFile(string name);

        void DeleteFile(string name);
    }

    /// <summary>
    /// Posts a request body to the data collector.
    /// </summary>
    internal interface IHttpRequestHandler
    {
        string ConvertToDataCollectionServerFormat(string webRequestData);

        WebRequest FireHttpPostRequest(Uri collectorUri, string webRequestBody, string authorizationHeader);

        void GetResponse(WebRequest webRequest);
    }

    /// <summary>
    /// Turns a data contract into the text that is sent.
    /// </summary>
    internal interface IEventDataFormatter<T> : IDisposable
    {
        string Serialize(T data);
    }

    /// <summary>
    /// How often and after which waits a failed action is tried again.
    /// </summary>
    internal interface IRetryStrategy
    {
        int MaxNumberOfRetries { get; }

        int GetNextRetryTimeoutInMiliSeconds(int currentRetryCount);

        bool IsFatalException(Exception exception);
    }

    /// <summary>
    /// A lock shared by the processes that upload the same cache folder.
    /// </summary>
    internal interface ISynchronizer : IDisposable
    {
        bool TryLock();

        void Release();

        string GetUniqueStringForSynchronization();
    }

    /// <summary>
    /// Reads the settings file and tells when it changes.
    /// </summary>
    internal interface IConfigurationWatcher
    {
        event EventHandler OnConfigurationChanged;

        Configurations GetConfigurations(Configurations defaultConfigurations);
    }

    /// <summary>
    /// Keeps the dimensions of the current request with the logical call context.
    /// </summary>
    internal interface IRequestContextStore
    {
        NaturalDimensions CreateNewRequestContext();

        NaturalDimensions GetRequestContext();

        void FreeRequestContext();

        void SetRequestContext(NaturalDimensions naturalDimensions);
    }

    /// <summary>
    /// What the library needs to know of the Visual Studio host.
    /// </summary>
    internal interface IVsPlatform
    {
        bool IsDebuggerAttached();
    }
}
