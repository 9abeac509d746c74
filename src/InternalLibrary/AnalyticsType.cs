namespace InternalLibrary
{
    /// <summary>
    /// Where a tool's usage telemetry goes: each value stands for one recorder of TelemetryLibrary.
    /// </summary>
    public enum AnalyticsType
    {
        /// <summary>Nothing is recorded (NoopTelemetryRecorder).</summary>
        None,

        /// <summary>The analytics monitor (EqatecTelemetryRecorder).</summary>
        TelerikAnalytics,

        /// <summary>The analytics monitor and Application Insights (TelemetryRecorder).</summary>
        TelerikAnalyticsAndApplicationInsights
    }
}
