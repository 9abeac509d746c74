using System;

namespace TelemetryLibrary
{
    /// <summary>
    /// Records how a tool is used: features, values, timed operations and exceptions, between
    /// Start and Stop.
    /// </summary>
    public interface ITelemetryRecorder
    {
        void Start();

        void Stop();

        void TrackFeatureUsage(string featureName);

        ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName);

        void TrackValue(string featureName, long trackedValue);

        void TrackException(Exception ex);
    }

    /// <summary>
    /// The timing of one feature: End completes it and returns the time taken, Cancel drops it,
    /// and Dispose cancels it while it still runs.
    /// </summary>
    public interface ITelemetryTimedOperation : IDisposable
    {
        string FeatureName { get; }

        TimeSpan Elapsed { get; }

        TimeSpan End();

        void Cancel();
    }
}
