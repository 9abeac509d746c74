// Stand-in for the EQATEC analytics monitor library, which no registry serves: only the members
// that TelemetryLibrary calls. It keeps what it is given and, on ForceSync and Stop, appends it
// to a text file in the temp folder, a line each with the product key and TestMode:
//   <temp>/EQATEC.Analytics.Monitor/<product key>.log
// Nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace EQATEC.Analytics.Monitor
{
    public interface IAnalyticsMonitorSettings
    {
        string ProductId { get; }

        bool TestMode { get; set; }
    }

    public interface IAnalyticsMonitor
    {
        void Start();

        void Stop();

        void TrackFeature(string featureName);

        TimingScope TrackFeatureStart(string featureName);

        void TrackFeatureValue(string featureName, long trackedValue);

        void TrackException(Exception exception);

        void TrackException(Exception exception, string contextMessage);

        void ForceSync();
    }

    public static class AnalyticsMonitorFactory
    {
        public static IAnalyticsMonitorSettings CreateSettings(string productId)
        {
            return new AnalyticsMonitorSettings(productId);
        }

        public static IAnalyticsMonitor CreateMonitor(IAnalyticsMonitorSettings settings)
        {
            return new AnalyticsMonitor(settings);
        }

        /// <summary>
        /// The file that a monitor with this product key writes to.
        /// </summary>
        public static string GetLogFilePath(string productId)
        {
            return Path.Combine(Path.GetTempPath(), "EQATEC.Analytics.Monitor", productId + ".log");
        }
    }

    /// <summary>
    /// A timing of one feature: completed, or cancelled (also by Dispose while running).
    /// </summary>
    public class TimingScope : IDisposable
    {
        private readonly Action<string> _record;
        private readonly string _featureName;
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private bool _isDone;

        internal TimingScope(string featureName, Action<string> record)
        {
            _featureName = featureName;
            _record = record;
        }

        public void Complete()
        {
            Finish("completed after " + _watch.ElapsedMilliseconds + " ms");
        }

        public void Cancel()
        {
            Finish("cancelled");
        }

        public void Dispose()
        {
            Cancel();
        }

        private void Finish(string outcome)
        {
            if (!_isDone)
            {
                _isDone = true;
                _record("timing " + _featureName + " " + outcome);
            }
        }
    }

    internal class AnalyticsMonitorSettings : IAnalyticsMonitorSettings
    {
        public AnalyticsMonitorSettings(string productId)
        {
            ProductId = productId;
        }

        public string ProductId { get; }

        public bool TestMode { get; set; }
    }

    internal class AnalyticsMonitor : IAnalyticsMonitor
    {
        private readonly IAnalyticsMonitorSettings _settings;
        private readonly List<string> _pending = new List<string>();
        private bool _isStarted;

        public AnalyticsMonitor(IAnalyticsMonitorSettings settings)
        {
            _settings = settings;
        }

        public void Start()
        {
            _isStarted = true;
            Record("started");
        }

        public void Stop()
        {
            if (_isStarted)
            {
                Record("stopped");
                ForceSync();
                _isStarted = false;
            }
        }

        public void TrackFeature(string featureName)
        {
            Record("feature " + featureName);
        }

        public TimingScope TrackFeatureStart(string featureName)
        {
            return new TimingScope(featureName, Record);
        }

        public void TrackFeatureValue(string featureName, long trackedValue)
        {
            Record("value " + featureName + " = " + trackedValue);
        }

        public void TrackException(Exception exception)
        {
            TrackException(exception, null);
        }

        public void TrackException(Exception exception, string contextMessage)
        {
            string text = "exception " + exception.GetType().FullName + ": " + exception.Message;
            for (Exception inner = exception.InnerException; inner != null; inner = inner.InnerException)
            {
                text += " ---> " + inner.GetType().FullName + ": " + inner.Message;
            }

            Record(contextMessage == null ? text : text + " (" + contextMessage + ")");
        }

        public void ForceSync()
        {
            string[] lines;
            lock (_pending)
            {
                lines = _pending.ToArray();
                _pending.Clear();
            }

            string path = AnalyticsMonitorFactory.GetLogFilePath(_settings.ProductId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.AppendAllLines(path, lines);
        }

        private void Record(string what)
        {
            lock (_pending)
            {
                _pending.Add(string.Format("{0:o} {1} TestMode={2} {3}", DateTime.UtcNow, _settings.ProductId, _settings.TestMode, what.Replace(Environment.NewLine, " ")));
            }
        }
    }
}
