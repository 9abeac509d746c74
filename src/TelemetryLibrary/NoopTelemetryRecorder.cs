/*
 * Stands in for a recorder that sends nothing: every tracking call is a no-op, but timed
 * operations still run a real Stopwatch, so callers get a genuine Elapsed.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class NoopTelemetryRecorder
        : ITelemetryRecorder
    {
        public void Start()
        {
            ;
        }

        public void Stop()
        {
            ;
        }

        public void TrackFeatureUsage(string featureName)
        {
            ;
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            // Unlike the EQATEC recorders, only null is rejected here, and an empty name is
            // accepted.
            if (featureName == null) { throw new ArgumentNullException(nameof(featureName)); }

            Stopwatch watch = Stopwatch.StartNew();
            return new StopwatchTimedOperation(featureName, watch);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            ;
        }

        public void TrackException(Exception ex)
        {
            ;
        }
    }
}
