/*
 * Times a feature with a Stopwatch that the caller passes in already running, and reports the
 * result nowhere.
 */
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class StopwatchTimedOperation : ITelemetryTimedOperation
    {
        internal StopwatchTimedOperation(string featureName, Stopwatch watch)
        {
            if (featureName == null) { throw new ArgumentNullException(nameof(featureName)); }
            if (watch == null) { throw new ArgumentNullException(nameof(watch)); }

            _featureName = featureName;
            _watch = watch;
        }

        public string FeatureName { get { return _featureName; } }

        public TimeSpan Elapsed { get { return _watch.Elapsed; } }

        Stopwatch _watch;

        string _featureName;


        public TimeSpan End()
        {
            // Stopping an already stopped Stopwatch has no effect, so repeated End calls, or End
            // after Cancel, return the same time.
            _watch.Stop();

            return _watch.Elapsed;
        }

        public void Cancel()
        {
            _watch.Stop();
        }

        public void Dispose()
        {
            // Dispose leaves the watch as it is, and Elapsed stays readable afterwards.
            ;
        }
    }
}
