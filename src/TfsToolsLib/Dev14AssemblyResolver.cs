/*
 * Reads install folders from the 32-bit local-machine registry view and, when at least one is
 * found, hooks the AppDomain assembly-resolve event so that assemblies the runtime cannot find are
 * looked up as Name.dll in those folders. Setup fills the shared static AssemblySearchPaths list
 * first and only then subscribes OnAssemblyResolve. The handler reads that list on every failed
 * load and probes the folders in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace TfsToolsLib
{
    internal static class Dev14AssemblyResolver
    {
        /// <summary>
        /// Subpath appended to each Express ProductDir; the InstallDir folder gets a shorter
        /// subpath without the Common7\IDE prefix.
        /// </summary>
        private const string TeamExplorerSubPath = @"Common7\IDE\CommonExtensions\Microsoft\TeamFoundation\Team Explorer";

        /// <summary>
        /// Shared list read by OnAssemblyResolve; it is never cleared, so each call to
        /// LoadAssemblySearchPaths appends its entries again.
        /// </summary>
        public static List<string> AssemblySearchPaths { get; } = new List<string>(5);

        /// <summary>
        /// Returns false without subscribing when no folder was found; each call that returns true
        /// adds one more subscription to the event.
        /// </summary>
        public static bool Setup()
        {
            LoadAssemblySearchPaths();
            if (AssemblySearchPaths.Count > 0)
            {
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The order of the checks sets the probe priority: main install, then the three Express
        /// editions, then the server Tools folder. A key or value that is missing or empty adds
        /// nothing.
        /// </summary>
        internal static void LoadAssemblySearchPaths()
        {
            string visualStudioDir = GetVisualStudio14InstallDir();
            if (!string.IsNullOrEmpty(visualStudioDir))
            {
                AssemblySearchPaths.Add(Path.Combine(visualStudioDir, @"CommonExtensions\Microsoft\TeamFoundation\Team Explorer"));
            }

            string wdExpressDir = GetWDExpressProductDir();
            if (!string.IsNullOrEmpty(wdExpressDir))
            {
                AssemblySearchPaths.Add(Path.Combine(wdExpressDir, TeamExplorerSubPath));
            }

            string vwdExpressDir = GetVWDExpressProductDir();
            if (!string.IsNullOrEmpty(vwdExpressDir))
            {
                AssemblySearchPaths.Add(Path.Combine(vwdExpressDir, TeamExplorerSubPath));
            }

            string vsWinExpressDir = GetVSWinExpressProductDir();
            if (!string.IsNullOrEmpty(vsWinExpressDir))
            {
                AssemblySearchPaths.Add(Path.Combine(vsWinExpressDir, TeamExplorerSubPath));
            }

            string tfsDir = GetTfsInstallDir();
            if (!string.IsNullOrEmpty(tfsDir))
            {
                AssemblySearchPaths.Add(Path.Combine(tfsDir, "Tools"));
            }
        }

        internal static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            foreach (string searchPath in AssemblySearchPaths)
            {
                string candidate = Path.Combine(searchPath, assemblyName.Name + ".dll");
                if (File.Exists(candidate))
                {
                    // The first existing file wins and is loaded from that path as it stands;
                    // returning null below lets resolution fail as normal.
                    return Assembly.LoadFrom(candidate);
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the 32-bit registry view explicitly, so 32- and 64-bit processes read the same
        /// keys; yields null if the key or the value is absent.
        /// </summary>
        internal static string GetVisualStudio14InstallDir()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0", false))
            {
                return key != null ? (string)key.GetValue("InstallDir", null) : null;
            }
        }

        /// <summary>
        /// Same lookup pattern, reading ProductDir from the WDExpress setup key.
        /// </summary>
        internal static string GetWDExpressProductDir()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\WDExpress\14.0\Setup\VS", false))
            {
                return key != null ? (string)key.GetValue("ProductDir", null) : null;
            }
        }

        /// <summary>
        /// Same lookup pattern, reading ProductDir from the VWDExpress setup key.
        /// </summary>
        internal static string GetVWDExpressProductDir()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\VWDExpress\14.0\Setup\VS", false))
            {
                return key != null ? (string)key.GetValue("ProductDir", null) : null;
            }
        }

        /// <summary>
        /// Same lookup pattern, reading ProductDir from the VSWinExpress setup key.
        /// </summary>
        internal static string GetVSWinExpressProductDir()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\VSWinExpress\14.0\Setup\VS", false))
            {
                return key != null ? (string)key.GetValue("ProductDir", null) : null;
            }
        }

        /// <summary>
        /// Reads InstallPath rather than InstallDir or ProductDir; LoadAssemblySearchPaths appends
        /// "Tools" to it.
        /// </summary>
        internal static string GetTfsInstallDir()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\TeamFoundationServer\14.0", false))
            {
                return key != null ? (string)key.GetValue("InstallPath", null) : null;
            }
        }
    }
}
