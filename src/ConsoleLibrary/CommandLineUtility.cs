/*
 * Runs a command-line tool built on an arguments type T. It parses the process's arguments into T,
 * lets the subclass cancel, and shows the banner. Only once the licence consent is given does it
 * start telemetry, register the start-up and call the subclass's OnExecute. A failure in OnExecute
 * is shown on the console, tracked and reported, and the outcome becomes the process exit code.
 * The console writers colour their output and gate verbose lines on the parsed Verbose switch; the
 * subclass writes its output through them.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BaseLibrary;
using InternalLibrary;
using InternalLibrary.ApplicationService;
using TelemetryLibrary;

namespace ConsoleLibrary
{
    /// <summary>
    /// The base of every command-line tool: it reads the command line into T, asks for the
    /// licence consent, registers the start-up with the application web service, runs
    /// OnExecute with usage telemetry, shows and reports what fails, and sets the exit code.
    /// </summary>
    public abstract class CommandLineUtility<T> : ITextOutputWriter where T : EulaArgumentsBase, new()
    {
        /// <summary>
        /// Consent is read from and stored in the current user's registry under one fixed key, so
        /// one acceptance covers later runs of every tool built on this class.
        /// </summary>
        private readonly IEulaProvider _eulaProvider = new RegistryEulaProvider();
        private readonly IErrorReporting _errorReporting;
        /// <summary>
        /// ConfigurationManager returns null when the setting is missing, and the value is passed
        /// as is to the web service calls.
        /// </summary>
        private readonly string _applicationServiceKey = ConfigurationManager.AppSettings["ApplicationServiceKey"];

        protected CommandLineUtility(AnalyticsType type)
        {
            Arguments = new T();
            // The entry assembly's file name without extension names the tool in the banner, the
            // help, telemetry and error reports.
            ExeNameWithoutExtension = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            AdditionalHelpText = string.Empty;
            Analytics = CreateRecorder(type);
            _errorReporting = new ApplicationServiceErrorReporting(_applicationServiceKey, ExeNameWithoutExtension);
        }

        public T Arguments { get; private set; }

        public ITelemetryRecorder Analytics { get; private set; }

        public string ExeNameWithoutExtension { get; private set; }

        /// <summary>
        /// Shown after the parameters in the help.
        /// </summary>
        protected string AdditionalHelpText { get; set; }

        /// <summary>
        /// Shown in the banner when set.
        /// </summary>
        protected string SpecialThanks { get; set; }

        /// <summary>
        /// Runs the tool on the process's command line and sets the process's exit code.
        /// </summary>
        public void Run()
        {
            // The first element of GetCommandLineArgs is the program path, so it is dropped before
            // parsing.
            Environment.ExitCode = (int)Run(Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        private ExitCodes Run(string[] args)
        {
            // A /? anywhere wins over every other argument, and help involves neither parsing nor
            // consent.
            if (args.Any(a => a == "/?" || a == "-?"))
            {
                ShowBanner();
                ShowHelp();
                return ExitCodes.Success;
            }

            if (args.Length == 0)
            {
                WriteError(Msg.NO_PARAMS_SUPPLIED);
                ShowHelp();
                return ExitCodes.UnrecognizedCommand;
            }

            // Parse writes straight into Arguments, so after a failure some fields may already be
            // set; the tool stops here regardless.
            string parseError = ArgumentParser.Parse(Arguments, args);
            if (parseError != null)
            {
                WriteError(parseError);
                WriteLine("Run " + ExeNameWithoutExtension + " /? for help.");
                return ExitCodes.UnrecognizedCommand;
            }

            // The hook runs after parsing, so a subclass can inspect Arguments and cancel before
            // the banner or consent prompt appears.
            var startingUp = new CancelEventArgs();
            OnStartingUp(startingUp);
            if (startingUp.Cancel)
            {
                return ExitCodes.NothingSucceeded;
            }

            ShowBanner();

            // /AcceptEula skips the prompt but still records consent, so later runs don't ask
            // either; a refusal returns before any telemetry starts.
            if (!_eulaProvider.HasUserGivenConsent())
            {
                if (!Arguments.AcceptEula && !_eulaProvider.ShowConsentUI())
                {
                    WriteWarning("The licence agreement was not accepted, so the tool ends here.");
                    return ExitCodes.NothingSucceeded;
                }

                _eulaProvider.RememberUserHasGivenConsent();
            }

            Analytics.Start();
            // Start-up registration is best effort: any failure, such as an unreachable service,
            // is swallowed and the tool goes on.
            OnError.ResumeNext(RegisterApplicationStartup);

            ExitCodes exitCode;
            // End is called only after OnExecute returns; when OnExecute throws, the operation is
            // disposed without End and the exception is tracked instead.
            using (ITelemetryTimedOperation operation = Analytics.TrackFeatureUsageStarted(ExeNameWithoutExtension))
            {
                try
                {
                    exitCode = OnExecute();
                    operation.End();
                }
                catch (Exception ex)
                {
                    // Any exception from OnExecute ends here, so the process exits with
                    // NothingSucceeded rather than crashing; the error report itself ignores
                    // service failures.
                    ShowException(ex);
                    Analytics.TrackException(ex);
                    _errorReporting.ReportError(ex.ToString());
                    exitCode = ExitCodes.NothingSucceeded;
                }
            }

            // Stop is reached on both paths, since OnExecute's exceptions are caught above.
            Analytics.Stop();
            return exitCode;
        }

        protected abstract ExitCodes OnExecute();

        protected virtual void OnStartingUp(CancelEventArgs e)
        {
        }

        protected virtual void ShowBanner()
        {
            WriteLine(ExeNameWithoutExtension + " v" + GetFileVersion());
            WriteLine();
        }

        /// <summary>
        /// The message of the exception and of each inner one; in verbose mode the whole of it.
        /// </summary>
        protected virtual void ShowException(Exception ex)
        {
            WriteError(ex.Message);
            // Each inner exception's message goes on its own line at the same indent; the full
            // text with stack traces only appears in verbose mode.
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                WriteError("  " + inner.Message);
            }

            WriteVerbose(ex.ToString());
        }

        private void ShowHelp()
        {
            WriteLine(ArgumentParser.GetHelp(typeof(T), ExeNameWithoutExtension));
            if (!string.IsNullOrEmpty(AdditionalHelpText))
            {
                WriteLine(AdditionalHelpText);
            }
        }

        private void RegisterApplicationStartup()
        {
            var client = new ApplicationServiceSoapClient();
            // The Abort in finally tears down the channel when the call or Close throws; messages
            // are printed only after Close.
            try
            {
                RegisterApplicationStartupResult result = client.RegisterApplicationStartup(
                    _applicationServiceKey, ExeNameWithoutExtension, GetFileVersion(), null, new ArrayOfString());
                client.Close();

                // A null result or null message list prints nothing; each message shows in cyan,
                // with its link on the next line when it has one.
                foreach (MessageInfo message in result?.Messages ?? new MessageInfo[0])
                {
                    WriteLine(ConsoleColor.Cyan, message.Text);
                    if (!string.IsNullOrEmpty(message.Url))
                    {
                        WriteLine(ConsoleColor.Cyan, message.Url);
                    }
                }
            }
            finally
            {
                client.Abort();
            }
        }

        private static string GetFileVersion()
        {
            // The entry assembly's file version is printed after " v" in the banner and sent with
            // the start-up registration.
            return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        }

        private static ITelemetryRecorder CreateRecorder(AnalyticsType type)
        {
            string telerikAnalyticsKey = ConfigurationManager.AppSettings["TelerikAnalyticsKey"];
            // None, and any value not listed, gives a recorder that records nothing; both other
            // kinds read their keys from the application settings.
            switch (type)
            {
                case AnalyticsType.TelerikAnalytics:
                    return new EqatecTelemetryRecorder(telerikAnalyticsKey);
                case AnalyticsType.TelerikAnalyticsAndApplicationInsights:
                    return new TelemetryRecorder(telerikAnalyticsKey, ConfigurationManager.AppSettings["ApplicationInsightsKey"]);
                default:
                    return new NoopTelemetryRecorder();
            }
        }

        public void Write(string value)
        {
            Console.Write(value);
        }

        public void Write(string format, params object[] args)
        {
            Console.Write(format, args);
        }

        public void WriteLine()
        {
            Console.WriteLine();
        }

        public void WriteLine(string value)
        {
            Console.WriteLine(value);
        }

        public void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void WriteLine(ConsoleColor color, string value)
        {
            // The previous colour is restored, so a coloured line doesn't change the colour of
            // later plain output.
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(value);
            Console.ForegroundColor = previous;
        }

        public void WriteVerbose(string value)
        {
            // Verbose is false until Parse sets it, so verbose output written before parsing never
            // appears.
            if (Arguments.Verbose)
            {
                WriteLine(ConsoleColor.Gray, value);
            }
        }

        public void WriteVerbose(string format, params object[] args)
        {
            // The formatted overloads format with string.Format under the current culture, then
            // hand the text to the plain overloads.
            WriteVerbose(string.Format(format, args));
        }

        public void WriteWarning(string message)
        {
            WriteLine(ConsoleColor.Yellow, message);
        }

        public void WriteWarning(string format, params object[] args)
        {
            WriteWarning(string.Format(format, args));
        }

        public void WriteError(string message)
        {
            WriteLine(ConsoleColor.Red, message);
        }

        public void WriteError(string format, params object[] args)
        {
            WriteError(string.Format(format, args));
        }
    }
}
