/*
 * Wraps one TraceSource behind ILogger, so every level of message goes to the same source with the
 * fixed event id 1 and differs only in its TraceEventType. The shared Instance builds its source
 * from DefaultTraceSwitchName, while the protected constructor lets a subclass pass in its own
 * source.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Diagnostics;

    internal class Logger : ILogger
    {
        /// <summary>
        /// Typed as ILogger because the trace methods are explicit interface implementations and
        /// cannot be called through a Logger reference.
        /// </summary>
        public static readonly ILogger Instance = new Logger();

        private const int DefaultTraceEventId = 1;
        private const string DefaultTraceSwitchName = "Microsoft.ApplicationInsights.Telemetry.Services";

        private readonly TraceSource _traceSource;

        /// <summary>
        /// Takes the source as given, with no null check; every trace call and
        /// IsInformationTracingOn depend on it.
        /// </summary>
        protected Logger(TraceSource traceSource)
        {
            _traceSource = traceSource;
        }

        private Logger() : this(new TraceSource(DefaultTraceSwitchName))
        {
        }

        void ILogger.TraceCritical(string traceMessage)
        {
            _traceSource.TraceEvent(TraceEventType.Critical, DefaultTraceEventId, traceMessage);
        }

        /// <summary>
        /// The format overloads hand format and args to TraceSource, which formats them itself,
        /// e.g. "Mutex creation failed. {0}" with an exception as the single argument.
        /// </summary>
        void ILogger.TraceCritical(string format, params object[] args)
        {
            _traceSource.TraceEvent(TraceEventType.Critical, DefaultTraceEventId, format, args);
        }

        void ILogger.TraceError(string traceMessage)
        {
            _traceSource.TraceEvent(TraceEventType.Error, DefaultTraceEventId, traceMessage);
        }

        void ILogger.TraceError(string format, params object[] args)
        {
            _traceSource.TraceEvent(TraceEventType.Error, DefaultTraceEventId, format, args);
        }

        void ILogger.TraceWarning(string traceMessage)
        {
            _traceSource.TraceEvent(TraceEventType.Warning, DefaultTraceEventId, traceMessage);
        }

        void ILogger.TraceWarning(string format, params object[] args)
        {
            _traceSource.TraceEvent(TraceEventType.Warning, DefaultTraceEventId, format, args);
        }

        void ILogger.TraceInformation(string traceMessage)
        {
            _traceSource.TraceEvent(TraceEventType.Information, DefaultTraceEventId, traceMessage);
        }

        void ILogger.TraceInformation(string format, params object[] args)
        {
            _traceSource.TraceEvent(TraceEventType.Information, DefaultTraceEventId, format, args);
        }

        void ILogger.TraceVerbose(string traceMessage)
        {
            _traceSource.TraceEvent(TraceEventType.Verbose, DefaultTraceEventId, traceMessage);
        }

        void ILogger.TraceVerbose(string format, params object[] args)
        {
            _traceSource.TraceEvent(TraceEventType.Verbose, DefaultTraceEventId, format, args);
        }

        /// <summary>
        /// Lets callers skip building costly messages when the source's switch would drop
        /// Information events.
        /// </summary>
        bool ILogger.IsInformationTracingOn
        {
            get
            {
                return _traceSource.Switch.ShouldTrace(TraceEventType.Information);
            }
        }
    }
}
