/*
 * Tracks one running EQATEC feature timing alongside a local Stopwatch and finishes it only once.
 * The constructor starts both. End completes the timing scope and returns the elapsed time, Cancel
 * abandons it, and Dispose cancels a still-running operation before disposing the scope. The
 * _isRunning flag turns repeated End or Cancel calls into no-ops, and _isDisposed does the same
 * for Dispose.
 */
using EQATEC.Analytics.Monitor;
using System;
using System.Diagnostics;

namespace TelemetryLibrary
{
    public class EqatecTelemetryTimedOperation : ITelemetryTimedOperation
    {
        public string FeatureName { get; private set; }
        public TimeSpan Elapsed { get { return _watch.Elapsed; } }

        bool _isRunning = false;
        bool _isDisposed = false;
        Stopwatch _watch = null;

        private TimingScope _timingScope;

        internal EqatecTelemetryTimedOperation(string featureName, TimingScope timingScope)
        {
            // An empty name is rejected as well, and it also raises ArgumentNullException.
            if (string.IsNullOrEmpty(featureName)) { throw new ArgumentNullException(nameof(featureName)); }
            if (timingScope == null) { throw new ArgumentNullException(nameof(timingScope)); }

            FeatureName = featureName;
            _timingScope = timingScope;

            _isRunning = true;
            _watch = Stopwatch.StartNew();
        }
    
        public TimeSpan End()
        {
            if (_isRunning)
            {
                // Only the first End returns a time; later calls return TimeSpan.Zero and do not
                // complete the scope again, while Elapsed keeps reporting the stopped time.
                TimeSpan elapsed = _watch.Elapsed;
                _watch.Stop();
                _isRunning = false;

                _timingScope.Complete();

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
            }
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                if (_isRunning)
                {
                    Cancel();
                }

                // Cancel runs before the scope is disposed, so an operation dropped without End is
                // cancelled, not completed.
                _timingScope.Dispose();
                _isDisposed = true;
            }
        }
    }
}
