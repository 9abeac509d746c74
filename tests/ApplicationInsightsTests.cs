/*
 * Tests the analytics library in two groups. ServerAnalyticsTests start the stub server as a
 * process, write an ApplicationInsights.config that points at its /stats collector, log events
 * through the static ServerAnalytics and then wait for the lines the collector prints, so they
 * check the path from logging to upload end to end. Because ServerAnalytics is static and shared,
 * those tests sit in one xUnit collection that runs without parallelism, and each calls Reset at
 * its end. AnalyticsRulesTests check single parts, all but the last without a network: the bounds
 * of the upload interval, how a config file is read, the event store's flush threshold, timed
 * events, retries and which failures count as fatal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.ApplicationInsights.Telemetry.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Writes an ApplicationInsights.config into a folder of its own and installs a core that
    /// reads it; the tests that use ServerAnalytics run one at a time.
    /// </summary>
    public static class AnalyticsSetup
    {
        public static string WriteConfig(string collectorUrl, double uploadIntervalInSeconds = 0.2)
        {
            // Each call makes a fresh folder named by a new GUID, so configs written by different
            // tests never overwrite each other.
            string folder = Path.Combine(Path.GetTempPath(), "ai-config-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ApplicationInsights.config"),
$@"<ApplicationInsights xmlns=""http://schemas.microsoft.com/ApplicationInsights/2013/Settings"">
  <Profiles>
    <Profile name=""Test"">
      <ServerAnalytics enabled=""true"">
        <DataCollectionUri>{collectorUrl}stats</DataCollectionUri>
        <DataUploadIntervalInSeconds>{uploadIntervalInSeconds}</DataUploadIntervalInSeconds>
      </ServerAnalytics>
    </Profile>
  </Profiles>
</ApplicationInsights>");
            return folder;
        }

        public static void UseConfigIn(string folder)
        {
            ServerAnalytics.Reset(AnalyticsCore.Create(folder));
        }

        public static string CacheFolder(string id)
        {
            // The cache folder name is the start id followed by the upper-cased user name; the
            // offline test watches this folder to see events stored and later removed.
            return FileManager.GetCacheDirectoryPath(id + Environment.UserName.ToUpperInvariant());
        }
    }

    /// <summary>
    /// ServerAnalytics holds static state, so the tests of this collection must not run alongside
    /// other collections; DisableParallelization keeps them apart.
    /// </summary>
    [CollectionDefinition("ServerAnalytics", DisableParallelization = true)]
    public class ServerAnalyticsCollection
    {
    }

    [Collection("ServerAnalytics")]
    public class ServerAnalyticsTests
    {
        [Fact]
        public void EventsAndTimedEventsReachTheCollector()
        {
            // The server starts first so that its BaseUrl can be written into the config.
            using (var server = new StubServerProcess())
            {
                AnalyticsSetup.UseConfigIn(AnalyticsSetup.WriteConfig(server.BaseUrl));
                ServerAnalytics.Start(Guid.NewGuid().ToString());

                IAnalyticsRequest request = ServerAnalytics.BeginRequest();
                // Count is a number and Kind a string; the asserts below expect the number among
                // the metrics and the string among the dimensions, which the Collector prints as
                // metrics[...] and dimensions[...].
                request.LogEvent("Tool/Run", new Dictionary<string, object> { { "Count", 3 }, { "Kind", "git" } });
                // The timed event is sent when the using block disposes it, with the time spent
                // inside the block.
                using (ServerAnalytics.CurrentRequest.StartTimedEvent("Tool/Timed"))
                {
                    Thread.Sleep(20);
                }

                // Single throws unless the result holds exactly one line.
                string run = server.WaitForLine("event Tool/Run", TimeSpan.FromSeconds(20)).Single();
                Assert.Contains("metrics[Count=3]", run);
                Assert.Contains("dimensions[Kind=git]", run);
                string timed = server.WaitForLine("event Tool/Timed", TimeSpan.FromSeconds(20)).Single();
                // The Collector prints duration={d} followed by a space, so a beacon without a
                // duration would print "duration= metrics[...]"; the absence of "duration= " shows
                // that a duration was sent.
                Assert.DoesNotContain("duration= ", timed);
                ServerAnalytics.Reset();
            }
        }

        [Fact]
        public void EventsAreCachedWhileTheCollectorIsDownAndUploadedOnceItIsUp()
        {
            // Nothing listens on this free port yet, so the first uploads fail as if the collector
            // were down.
            int port = StubServerProcess.FreePort();
            AnalyticsSetup.UseConfigIn(AnalyticsSetup.WriteConfig($"http://localhost:{port}/"));
            string id = Guid.NewGuid().ToString();
            string cache = AnalyticsSetup.CacheFolder(id);
            ServerAnalytics.Start(id);

            ServerAnalytics.BeginRequest().LogEvent("Tool/Offline");
            // One file in the cache folder means the events of the failed upload were kept on
            // disk.
            WaitUntil(() => Directory.Exists(cache) && Directory.GetFiles(cache).Length == 1);

            // The server takes the same port as the config, so the library's next upload reaches
            // it; the cached event is then printed and its file removed.
            using (var server = new StubServerProcess(port))
            {
                server.WaitForLine("event Tool/Offline", TimeSpan.FromSeconds(20));
                WaitUntil(() => Directory.GetFiles(cache).Length == 0);
            }

            ServerAnalytics.Reset();
        }

        [Fact]
        public void NothingIsSentWhileDisabled()
        {
            using (var server = new StubServerProcess())
            {
                AnalyticsSetup.UseConfigIn(AnalyticsSetup.WriteConfig(server.BaseUrl));
                ServerAnalytics.Start(Guid.NewGuid().ToString());
                // Hidden is logged while disabled and Shown after enabling again; waiting for
                // Shown first gives any upload time to arrive before the check that Hidden never
                // did.
                ServerAnalytics.Enabled = false;
                ServerAnalytics.BeginRequest().LogEvent("Tool/Hidden");
                ServerAnalytics.Enabled = true;
                ServerAnalytics.CurrentRequest.LogEvent("Tool/Shown");

                server.WaitForLine("event Tool/Shown", TimeSpan.FromSeconds(20));
                Assert.DoesNotContain(server.Lines, l => l.Contains("Tool/Hidden"));
                ServerAnalytics.Reset();
            }
        }

        /// <summary>
        /// Polls the condition every 100 ms and fails with "timed out" once 20 seconds have passed
        /// while it is still false.
        /// </summary>
        internal static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(100);
            }
        }
    }

    public class AnalyticsRulesTests
    {
        /// <summary>
        /// A value below the range is raised to 0.1 and one above it is lowered to 1800, while 5
        /// lies within and is kept as given.
        /// </summary>
        [Theory]
        [InlineData(0, 0.1)]
        [InlineData(3600, 1800)]
        [InlineData(5, 5)]
        public void UploadIntervalIsKeptWithinItsBounds(double given, double expected)
        {
            Assert.Equal(expected, new Configurations { DataUploadIntervalInSeconds = given }.DataUploadIntervalInSeconds);
        }

        [Fact]
        public void SettingsComeFromTheActiveProfileWithElementsBeforeAttributesAndDefaultsForTheRest()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ApplicationInsights.config"),
@"<ApplicationInsights xmlns=""http://schemas.microsoft.com/ApplicationInsights/2013/Settings"">
  <ActiveProfile>Second</ActiveProfile>
  <Profiles>
    <Profile name=""First""><ServerAnalytics DataUploadIntervalInSeconds=""1"" /></Profile>
    <Profile name=""Second"">
      <ServerAnalytics DataUploadIntervalInSeconds=""9"" CollectUserName=""maybe"">
        <DataUploadIntervalInSeconds>7</DataUploadIntervalInSeconds>
      </ServerAnalytics>
      <ComponentSettings ComponentId=""abc"" />
    </Profile>
  </Profiles>
</ApplicationInsights>");
            var defaults = new Configurations { CollectUserName = true, Enabled = false };

            // ActiveProfile picks Second, so First's interval of 1 is ignored, and in Second the
            // element value 7 wins over the attribute 9. ComponentId abc becomes
            // ApplicationInsightsId. CollectUserName "maybe" is not a boolean, so the default true
            // stays, and Enabled and DataCollectionUri, which the file leaves out, come from the
            // defaults.
            Configurations read = new ConfigurationWatcher(folder, "ApplicationInsights.config").GetConfigurations(defaults);

            Assert.Equal(7, read.DataUploadIntervalInSeconds);
            Assert.Equal("abc", read.ApplicationInsightsId);
            Assert.True(read.CollectUserName);
            Assert.False(read.Enabled);
            Assert.Equal(defaults.DataCollectionUri, read.DataCollectionUri);
        }

        [Fact]
        public void AProfileWithoutServerAnalyticsAndAMissingFileGiveTheDefaults()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var defaults = new Configurations { DataUploadIntervalInSeconds = 42 };
            // No file exists yet, so the defaults come back unchanged.
            Assert.Equal(42, new ConfigurationWatcher(folder, "ApplicationInsights.config").GetConfigurations(defaults).DataUploadIntervalInSeconds);

            File.WriteAllText(Path.Combine(folder, "ApplicationInsights.config"),
@"<ApplicationInsights xmlns=""http://schemas.microsoft.com/ApplicationInsights/2013/Settings"">
  <Profiles><Profile name=""Only""><ComponentSettings ComponentId=""abc"" /></Profile></Profiles>
</ApplicationInsights>");
            // The only profile has no ServerAnalytics element, so every setting is a default and
            // even the ComponentId abc of its ComponentSettings is not taken.
            Configurations read = new ConfigurationWatcher(folder, "ApplicationInsights.config").GetConfigurations(defaults);
            Assert.Equal(42, read.DataUploadIntervalInSeconds);
            Assert.Null(read.ApplicationInsightsId);
        }

        [Fact]
        public void TheThousandthEventAsksForOneFlushUntilTheEventsAreTaken()
        {
            var store = new EventStore();
            int flushes = 0;
            store.FlushBatch += (s, e) => flushes++;
            var beacon = new Beacon();

            // 999 events stay below the threshold; the 1000th asks for a flush, and the 1001st
            // asks for none because the batch has not been taken yet.
            for (int i = 0; i < 999; i++) store.AddEvent(new AnalyticsEvent("e", beacon));
            Assert.Equal(0, flushes);
            store.AddEvent(new AnalyticsEvent("e", beacon));
            store.AddEvent(new AnalyticsEvent("e", beacon));
            Assert.Equal(1, flushes);

            // After GetEvents has handed out all 1001 events, 1000 new ones bring the second
            // flush.
            Assert.Equal(1001, store.GetEvents().Count());
            for (int i = 0; i < 1000; i++) store.AddEvent(new AnalyticsEvent("e", beacon));
            Assert.Equal(2, flushes);
        }

        [Fact]
        public void ACancelledTimedEventSendsNothingAndAnEndedOneIsSentOnce()
        {
            var configurations = new Configurations { ApplicationInsightsId = Guid.NewGuid().ToString() };
            var sent = new List<AnalyticsEvent>();

            // sent.Add is passed as the send callback, so sent records every event the timed
            // events emit; End after Cancel adds nothing.
            var cancelled = new TimedAnalyticsEvent("cancelled", new Beacon(), sent.Add, null, configurations);
            cancelled.Cancel();
            cancelled.End();

            // Ending and then disposing sends once, and the data value n=1 arrives as a metric
            // named n.
            var ended = new TimedAnalyticsEvent("ended", new Beacon(), sent.Add, new Dictionary<string, object> { { "n", 1 } }, configurations);
            ended.End();
            ended.Dispose();

            Assert.Equal(new[] { "ended" }, sent.Select(e => e.Name));
            Assert.Equal("n", sent[0].Data.Metrics.Single().PairName);
        }

        [Fact]
        public void AFatalFailureIsNotRetriedAndOthersAreRetriedUntilTheLastTry()
        {
            int calls = 0;
            var retryer = new ActionRetryer(new InstantRetryStrategy());

            // ConnectFailure is fatal under the strategy below, so it is thrown after the first
            // call without a retry.
            Assert.Throws<WebException>(() => retryer.ExecuteWithRetry(() => { calls++; throw new WebException("down", WebExceptionStatus.ConnectFailure); }));
            Assert.Equal(1, calls);

            calls = 0;
            // Timeout is not fatal: one call plus MaxNumberOfRetries of 2 makes 3, and the
            // exception from the third call is the one thrown.
            var last = Assert.Throws<WebException>(() => retryer.ExecuteWithRetry(() => { calls++; throw new WebException("try " + calls, WebExceptionStatus.Timeout); }));
            Assert.Equal(3, calls);
            Assert.Equal("try 3", last.Message);

            calls = 0;
            // A failure followed by a success returns normally after two calls.
            retryer.ExecuteWithRetry(() => { if (++calls == 1) throw new WebException("once", WebExceptionStatus.Timeout); });
            Assert.Equal(2, calls);
        }

        [Fact]
        public void FailuresAreFatalByTheirKind()
        {
            var refused = new WebException("refused", WebExceptionStatus.ConnectFailure);
            var timeout = new WebException("timeout", WebExceptionStatus.Timeout);
            // A refused connection is fatal both for networking and for continuing a file upload;
            // a timeout is fatal only for the upload.
            Assert.True(FatalExceptionHandler.IsFatalNetworkException(refused));
            Assert.True(FatalExceptionHandler.IsFatalForContinuingFileUpload(refused));
            Assert.False(FatalExceptionHandler.IsFatalNetworkException(timeout));
            Assert.True(FatalExceptionHandler.IsFatalForContinuingFileUpload(timeout));

            using (var server = new StubServerProcess())
            {
                // The stub server answers 404 for a path it does not know, and the resulting
                // protocol error counts as fatal for networking but lets a file upload continue.
                var notFound = Assert.Throws<WebException>(() => WebRequest.Create(server.BaseUrl + "nothing").GetResponse());
                Assert.True(FatalExceptionHandler.IsFatalNetworkException(notFound));
                Assert.False(FatalExceptionHandler.IsFatalForContinuingFileUpload(notFound));
            }
        }

        /// <summary>
        /// Retries at once, at most twice, and treats as fatal whatever IsFatalNetworkException
        /// does, so the retry test runs without waiting.
        /// </summary>
        private class InstantRetryStrategy : IRetryStrategy
        {
            public int MaxNumberOfRetries => 2;

            public int GetNextRetryTimeoutInMiliSeconds(int currentRetryCount) => 0;

            public bool IsFatalException(Exception exception) => FatalExceptionHandler.IsFatalNetworkException(exception);
        }
    }
}
