/*
 * Sends usage telemetry to an EQATEC analytics monitor, and removes the local machine, user and
 * domain names from exception messages before reporting them. The constructor builds the monitor
 * from a key and switches on test mode for a few specific user or machine names. Start then starts
 * the monitor and records which of those names matched. Feature, value and timed-feature calls
 * pass straight to the monitor, and timed ones come back wrapped in an
 * EqatecTelemetryTimedOperation. TrackException rewrites the message of the exception and of each
 * inner exception in place, tracks it, then forces a sync.
 */
using EQATEC.Analytics.Monitor;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace TelemetryLibrary
{
    public class EqatecTelemetryRecorder
      : ITelemetryRecorder
    {
        /// <summary>
        /// Created once in the constructor and shared by every tracking method; no method checks
        /// whether Start has run first.
        /// </summary>
        IAnalyticsMonitor monitor;

        public EqatecTelemetryRecorder(string telerikAnalyticsKey)
        {
            InitializeTelerikAnalytics(telerikAnalyticsKey);
        }

        

        private void InitializeTelerikAnalytics(string telerikAnalyticsKey)
        {
            IAnalyticsMonitorSettings settings = AnalyticsMonitorFactory.CreateSettings(telerikAnalyticsKey);
            // TestMode has to be set on the settings before CreateMonitor, because the monitor is
            // built from them; passing true to string.Compare makes each name match in any case.
            settings.TestMode = IsTestEnvironment();

            monitor = AnalyticsMonitorFactory.CreateMonitor(settings);
        }

        private static bool IsTestEnvironment()
        {
            return string.Compare(Environment.UserName, "devuser", true) == 0 ||
                   string.Compare(Environment.MachineName, "DEVSERVER", true) == 0 ||
                   string.Compare(Environment.MachineName, "VSALM", true) == 0;
        }
        
        public void Start()
        {
            monitor.Start();

            // The two if/else chains are independent, so one Start can record up to two
            // special-user features: one chosen by user name and then domain, and one chosen by
            // machine name.
            if (string.Compare(Environment.UserName, "devuser", true) == 0) { monitor.TrackFeature("SpecialUsers.IsDevUser"); }
            else if (string.Compare(Environment.UserDomainName, "REDMOND", true) == 0) { monitor.TrackFeature("SpecialUsers.IsRedmond"); }
            if (string.Compare(Environment.MachineName, "VSALM", true) == 0) { monitor.TrackFeature("SpecialUsers.IsVSALM"); }
            else if (string.Compare(Environment.MachineName, "DEVSERVER", true) == 0) { monitor.TrackFeature("SpecialUsers.DEVSERVER"); }
        }

        public void Stop()
        {
            monitor.Stop();
        }
        

        public void TrackFeatureUsage(string featureName)
        {
            monitor.TrackFeature(featureName);
        }

        /// <summary>
        /// The returned operation owns the timing scope, and the caller finishes it with End,
        /// Cancel or Dispose.
        /// </summary>
        public ITelemetryTimedOperation TrackFeatureUsageStarted(string featureName)
        {
            TimingScope trackedFeature = monitor.TrackFeatureStart(featureName);

            return new EqatecTelemetryTimedOperation(featureName,trackedFeature);
        }

        public void TrackValue(string featureName, long trackedValue)
        {
            monitor.TrackFeatureValue(featureName, trackedValue);
        }

        public void TrackException(Exception ex)
        {
            // A failure while scrubbing is reported as its own exception, and the original is
            // still tracked; its message may then be only partly scrubbed if an inner exception
            // failed.
            try
            {
                RemoveSensitiveData(ex);
            }
            catch (Exception ex2)
            {
                monitor.TrackException(ex2, "Swallowed exception when trying to remove sensitive information (by using reflection on the internal _message field)");
            }

            monitor.TrackException(ex);
            // Asks the monitor to sync right after each tracked exception.
            monitor.ForceSync();
        }
        
        private void RemoveSensitiveData(Exception ex)
        {
            // Overwrites the message field through reflection because Message has no setter;
            // the field is declared by Exception itself, and its own text is sanitised, so a
            // Message that a derived type extends (such as the parameter name) is not extended
            // twice.
            FieldInfo messageField = typeof(Exception).GetField("_message",
                BindingFlags.NonPublic | BindingFlags.Instance);
            // When the field holds null, the public Message text is scrubbed and stored in the
            // field instead.
            messageField.SetValue(ex, RemoveSensitiveData((string)messageField.GetValue(ex) ?? ex.Message));

            if (ex.InnerException != null)
            {
                // The recursion walks the whole InnerException chain, so each nested message is
                // rewritten too.
                RemoveSensitiveData(ex.InnerException);
            }
        }
        
        private string RemoveSensitiveData(string textWithSensitiveData)
        {
            List<string> values = new List<string>();
            values.Add(Environment.MachineName);
            values.Add(Environment.UserName);
            values.Add(Environment.UserDomainName);

            // Names are escaped and joined into an alternation, for example "(?:PC1|bob|CORP)", so
            // each occurrence in any case becomes "<value>".
            string pattern = "(?:" + string.Join("|", values.ConvertAll(Regex.Escape)) + ")";

            // Escaping makes characters such as '.' or '-' in a name match literally; for example,
            // on machine PC1 the text "Log on pc1 failed" becomes "Log on <value> failed".
            return Regex.Replace(textWithSensitiveData, pattern, "<value>", RegexOptions.IgnoreCase);
        }

        private string ToAppInsightsFeature(string featureName)
        {
            return featureName.Replace('.', '/');
        }
    }
}
