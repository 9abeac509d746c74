/*
 * Reports usage to two services at once: an EQATEC analytics monitor held in a field, and
 * Application Insights through the static ServerAnalytics class. The constructor builds the
 * monitor and opens a single Application Insights request with reporting disabled. Start starts
 * the monitor and enables ServerAnalytics, and Stop stops the monitor and disposes that request.
 * Every tracking call goes to both services, with dotted feature names turned into slash paths for
 * Application Insights. Exceptions have machine, user and domain names removed before either
 * service sees them.
 */
using EQATEC.Analytics.Monitor;
using Microsoft.ApplicationInsights.Telemetry.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace TelemetryLibrary
{
    public class TelemetryRecorder
      : ITelemetryRecorder
    {
        IAnalyticsMonitor monitor;

        public TelemetryRecorder(string telerikAnalyticsKey, string appInsightsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
            InitializeAppInsights(appInsightsKey);
        }

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            settings.TestMode = IsTestEnvironment();

            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            return string.Compare(Environment.UserName, "devuser", true) == 0 ||
                   string.Compare(Environment.MachineName, "DEVSERVER", true) == 0 ||
                   string.Compare(Environment.MachineName, "VSALM", true) == 0;
        }

        private static void InitializeAppInsights(string appInsightsKey)
        {
            // Client IP collection is switched off before Start, and the request's IP field is
            // blanked below as well.
            ServerAnalytics.CollectClientIPAddress = false;
            ServerAnalytics.Start(appInsightsKey);
            // Reporting stays off until Start enables it, even though the request below is opened
            // now.
            ServerAnalytics.Enabled = false;

            // BeginRequest opens the one request that every later LogEvent and StartTimedEvent
            // goes through, so it has to exist before any tracking call; ClientBrowser is given
            // the executable's file name.
            ServerAnalytics.BeginRequest();
            ServerAnalytics.CurrentRequest.ClientOperatingSystem = Environment.OSVersion.VersionString;
            ServerAnalytics.CurrentRequest.ClientLanguage = Thread.CurrentThread.CurrentUICulture.EnglishName;
            ServerAnalytics.CurrentRequest.ClientBrowser = Path.GetFileName(Application.ExecutablePath);
            ServerAnalytics.CurrentRequest.ClientIPAddress = "";
        }

        public void Start()
        {
            monitor.Start();
            ServerAnalytics.Enabled = true;

            // One feature can be recorded for the user or domain, and separately one for the
            // machine.
            if (string.Compare(Environment.UserName, "devuser", true) == 0) { monitor.TrackFeature("SpecialUsers.IsDevUser"); }
            else if (string.Compare(Environment.UserDomainName, "REDMOND", true) == 0) { monitor.TrackFeature("SpecialUsers.IsRedmond"); }
            if (string.Compare(Environment.MachineName, "VSALM", true) == 0) { monitor.TrackFeature("SpecialUsers.IsVSALM"); }
            else if (string.Compare(Environment.MachineName, "DEVSERVER", true) == 0) { monitor.TrackFeature("SpecialUsers.DEVSERVER"); }
        }

        public void Stop()
        {
            monitor.Stop();
            // Disposing the current request ends the request opened in InitializeAppInsights.
            ServerAnalytics.CurrentRequest.Dispose();
        }

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName));
        }

        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            TimingScope trackedFeature = monitor.TrackFeatureStart(featureName);
            // Both services start timing the same feature, and the returned operation ends or
            // cancels them together.
            ITimedAnalyticsEvent trackedAppInsightsEvent = ServerAnalytics.CurrentRequest.StartTimedEvent(ToAppInsightsFeature(featureName));

            return new TelemetryTimedOperation(featureName, trackedFeature, trackedAppInsightsEvent);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);
            // The number is sent as a "Value" property on an event named after the feature.
            ServerAnalytics.CurrentRequest.LogEvent(ToAppInsightsFeature(featureName), new Dictionary<string, object>() { { "Value", trackedValue } });
        }

        public void TrackException(Exception ex)
        {
            try
            {
                // Scrubbing runs before either service is called, so both receive the rewritten
                // messages.
                RemoveSensitiveData(ex);
            }
            catch (Exception ex2)
            {
                monitor.TrackException(ex2, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);
            monitor.ForceSync();

            // Application Insights receives the full ex.ToString() text, including type and stack
            // trace, as the event name.
            ServerAnalytics.CurrentRequest.LogEvent(ex.ToString());
        }

        private void RemoveSensitiveData(Exception ex)
        {
            FieldInfo messageField = typeof(Exception).GetField("_message",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // A null field falls back to the public Message, which is scrubbed and then stored in
            // the field.
            messageField.SetValue(ex, RemoveSensitiveData((string)messageField.GetValue(ex) ?? ex.Message));

            if (ex.InnerException != null)
            {
                RemoveSensitiveData(ex.InnerException);
            }
        }

        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            List<string> values = new List<string>();
            values.Add(Environment.MachineName);
            values.Add(Environment.UserName);
            values.Add(Environment.UserDomainName);

            // The escaped names are joined into one alternation that matches in any case; for
            // example, "Error on PC1" becomes "Error on <value>".
            string pattern = "(?:" + string.Join("|", values.ConvertAll(Regex.Escape)) + ")";

            return Regex.Replace(textWithSensitiveData, pattern, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            // For example, "Tool.Feature.Sub" becomes "Tool/Feature/Sub".
            return featureName.Replace('.', '/');
        }
    }
}
