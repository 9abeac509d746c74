/*
 * Exercises the telemetry recorders. The EQATEC-based recorder must write features, values,
 * timings and exceptions to its local monitor log with machine and user names masked as <value>.
 * TelemetryRecorder must also send the same events to a collector, here the stub server, with
 * dotted names turned into paths. The no-op recorder only measures time. The log is read after
 * Stop, at the file that AnalyticsMonitorFactory.GetLogFilePath gives for the key.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using EQATEC.Analytics.Monitor;
using TelemetryLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("ServerAnalytics")]
    public class TelemetryTests
    {
        [Fact]
        public void EqatecRecorderPassesEverythingToTheMonitorWithoutMachineAndUserNames()
        {
            // A new key per test gives each test its own log file.
            string key = "key-" + Guid.NewGuid().ToString("N");
            var recorder = new EqatecTelemetryRecorder(key);
            recorder.Start();
            recorder.TrackFeatureUsage("Tool.Feature");
            recorder.TrackValue("Tool.Value", 42);
            using (ITelemetryTimedOperation operation = recorder.TrackFeatureUsageStarted("Tool.Timed"))
            {
                operation.End();
            }
            recorder.TrackException(new InvalidOperationException($"failed on {Environment.MachineName} for {Environment.UserName}"));
            // The inner exception is written after " ---> ", and its user name is masked as well.
            recorder.TrackException(new ArgumentException("bad path", "path", new IOException("denied for " + Environment.UserName)));
            recorder.Stop();

            string[] log = File.ReadAllLines(AnalyticsMonitorFactory.GetLogFilePath(key));
            // Each log line carries the key followed by " TestMode=".
            Assert.All(log, line => Assert.Contains(key + " TestMode=", line));
            Assert.Contains(log, l => l.EndsWith("feature Tool.Feature"));
            Assert.Contains(log, l => l.EndsWith("value Tool.Value = 42"));
            Assert.Contains(log, l => l.Contains("timing Tool.Timed completed"));
            Assert.DoesNotContain(log, l => l.Contains("timing Tool.Timed cancelled"));
            // Single also requires that the exception was logged exactly once.
            string exception = log.Single(l => l.Contains("exception System.InvalidOperationException"));
            Assert.Contains("failed on <value> for <value>", exception);
            string argument = log.Single(l => l.Contains("exception System.ArgumentException"));
            Assert.EndsWith("bad path Parameter name: path ---> System.IO.IOException: denied for <value>", argument);
        }

        [Fact]
        public void TelemetryRecorderAlsoSendsEventsToTheCollectorAsPaths()
        {
            using (var server = new StubServerProcess())
            {
                // Analytics is pointed at a config written for the stub server's URL.
                AnalyticsSetup.UseConfigIn(AnalyticsSetup.WriteConfig(server.BaseUrl));
                string key = "key-" + Guid.NewGuid().ToString("N");
                var recorder = new TelemetryRecorder(key, Guid.NewGuid().ToString());
                recorder.Start();
                recorder.TrackFeatureUsage("Tool.Feature");
                recorder.TrackValue("Tool.Value", 42);
                recorder.TrackFeatureUsageStarted("Tool.Timed").End();
                recorder.TrackException(new InvalidOperationException("failed for " + Environment.UserName));
                recorder.Stop();

                // On the collector side the dots in "Tool.Feature" become slashes, giving
                // Tool/Feature.
                server.WaitForLine("event Tool/Feature", TimeSpan.FromSeconds(20));
                // The tracked value 42 is sent as a metric named Value.
                Assert.Contains("metrics[Value=42]", server.WaitForLine("event Tool/Value", TimeSpan.FromSeconds(20)).Single());
                server.WaitForLine("event Tool/Timed", TimeSpan.FromSeconds(20));
                // Exceptions are sent under their type name, and the user name is masked here too.
                string exception = server.WaitForLine("event System.InvalidOperationException", TimeSpan.FromSeconds(20)).Single();
                Assert.Contains("failed for <value>", exception);
                // The same recorder still writes the local monitor log.
                Assert.Contains(File.ReadAllLines(AnalyticsMonitorFactory.GetLogFilePath(key)), l => l.EndsWith("feature Tool.Feature"));
                // ServerAnalytics is reset through a static call, so it is cleared before the stub
                // server stops.
                Microsoft.ApplicationInsights.Telemetry.Services.ServerAnalytics.Reset();
            }
        }

        [Fact]
        public void NoopRecorderTimesWithoutRecording()
        {
            var recorder = new NoopTelemetryRecorder();
            recorder.Start();
            ITelemetryTimedOperation operation = recorder.TrackFeatureUsageStarted("Tool.Timed");
            Thread.Sleep(20);
            // End returns the elapsed time, so it is at least the 20 ms slept.
            Assert.True(operation.End() >= TimeSpan.FromMilliseconds(20));
            recorder.Stop();
        }

        [Fact]
        public void AnEndedOperationEndsOnceAndStaysCompletedWhenDisposed()
        {
            string key = "key-" + Guid.NewGuid().ToString("N");
            var recorder = new EqatecTelemetryRecorder(key);
            recorder.Start();
            ITelemetryTimedOperation ended = recorder.TrackFeatureUsageStarted("Tool.Ended");
            Thread.Sleep(5);
            // The first End returns the measured time, and a second End returns zero.
            Assert.NotEqual(TimeSpan.Zero, ended.End());
            Assert.Equal(TimeSpan.Zero, ended.End());
            ended.Dispose();
            ITelemetryTimedOperation cancelled = recorder.TrackFeatureUsageStarted("Tool.Cancelled");
            // After Cancel, End returns zero and the log shows "cancelled" rather than
            // "completed".
            cancelled.Cancel();
            Assert.Equal(TimeSpan.Zero, cancelled.End());
            recorder.Stop();

            string[] log = File.ReadAllLines(AnalyticsMonitorFactory.GetLogFilePath(key));
            Assert.Single(log, l => l.Contains("timing Tool.Ended completed"));
            Assert.DoesNotContain(log, l => l.Contains("timing Tool.Ended cancelled"));
            Assert.Contains(log, l => l.Contains("timing Tool.Cancelled cancelled"));
        }
    }
}
