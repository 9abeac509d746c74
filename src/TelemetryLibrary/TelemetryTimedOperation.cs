/*
 * Wraps one feature timing that runs in EQATEC and in Application Insights at the same time, plus
 * a local Stopwatch that supplies the elapsed time. End completes both timings and returns how
 * long they ran, and Cancel abandons both. Dispose cancels a still-running operation before
 * disposing both. _isRunning lets only the first End or Cancel take effect, and _isDisposed does
 * the same for Dispose.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class TelemetryTimedOperation : ITelemetryTimedOperation
    {
        public string FeatureName { get; private set; }
        public TimeSpan Elapsed { get { return _watch.Elapsed; } }

        bool _isRunning = false;
        bool _isDisposed = false;
        Stopwatch _watch = null;

        private TimingScope _timingScope;
        private ITimedAnalyticsEvent _timedEvent;

        internal TelemetryTimedOperation(string featureName, TimingScope timingScope, ITimedAnalyticsEvent timedEvent)
        {
            // An empty name fails with ArgumentNullException, just as a null one does.
            if (string.IsNullOrEmpty(featureName)) { throw new ArgumentNullException(nameof(featureName)); }
            if (timingScope == null) { throw new ArgumentNullException(nameof(timingScope)); }
            if (timedEvent == null) { throw new ArgumentNullException("event"); }

            FeatureName = featureName;
            _timingScope = timingScope;
            _timedEvent = timedEvent;

            _isRunning = true;
            _watch = Stopwatch.StartNew();
        }
    

        public TimeSpan End()
        {
            if (_isRunning)
            {
                // Only the first End returns a time; later calls return TimeSpan.Zero and leave
                // both timings alone. The EQATEC scope completes before the Application Insights
                // event ends.
                TimeSpan elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;

                _timingScope.Complete();
                _timedEvent.End();

                return elapsed;
            }

            return TimeSpan.Zero;
        }

        public void Cancel()
        {
            if (_isRunning)
            {
                _watch.Stop();
                _isRunning = false;

                _timingScope.Cancel();
                _timedEvent.Cancel();
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Cancelling first means an operation dropped without End is cancelled in both
                // services rather than completed.
                if (_isRunning)
                {
                    Cancel();
                }

                _timingScope.Dispose();
                _timedEvent.Dispose();
                _isDisposed = true;
            }
        }
    }
}
