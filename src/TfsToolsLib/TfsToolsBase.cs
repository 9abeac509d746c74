/*
 * Shared base for the command-line tools. Startup first turns on verbose mode from the
 * SYSTEM_DEBUG environment variable and then runs the base startup, and the banner is built from
 * assembly attributes.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using ConsoleLibrary;
using InternalLibrary;

namespace TfsToolsLib
{
    public abstract class TfsToolsBase<T> : CommandLineUtility<T> where T : EulaArgumentsBase, new()
    {
        public TfsToolsBase(AnalyticsType type)
            : base(type)
        {
        }

        protected override void OnStartingUp(CancelEventArgs e)
        {
            // Runs before the base startup, so Arguments.Verbose is already set from SYSTEM_DEBUG
            // when the base startup runs.
            DetectSystemDebugEnvironmentVariable();
            base.OnStartingUp(e);
        }

        /// <summary>
        /// An explicit verbose flag wins; otherwise SYSTEM_DEBUG must parse as bool true, so "1"
        /// does not turn verbose on.
        /// </summary>
        private void DetectSystemDebugEnvironmentVariable()
        {
            if (Arguments.Verbose)
            {
                return;
            }

            string systemDebug = Environment.GetEnvironmentVariable("SYSTEM_DEBUG");
            bool isDebug;
            if (!string.IsNullOrEmpty(systemDebug) && bool.TryParse(systemDebug, out isDebug) && isDebug)
            {
                Arguments.Verbose = true;
                WriteVerbose("Verbose mode activated (%SYSTEM_DEBUG% was set)");
            }
        }

        protected override void ShowBanner()
        {
            // The attributes come from the assembly that declares the concrete arguments type, so
            // each tool shows its own title. All four attributes must be present, because each
            // property is read without a null check.
            Assembly assembly = Arguments.GetType().Assembly;
            string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            string copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
            string fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            string description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>().Description;

            WriteLine(string.Format("{0} v{1}", title, fileVersion));
            WriteLine(copyright);
            // The SpecialThanks line is printed only when it is not null or empty.
            if (!string.IsNullOrEmpty(SpecialThanks))
            {
                WriteLine(SpecialThanks);
            }
            WriteLine("TFS Tools - tfstools.example");
            WriteLine();
            WriteLine(description);
            WriteLine();
        }
    }
}
