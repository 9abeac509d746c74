/*
 * Prepares a private copy of the built tool under a new temp folder and rewrites its config so the
 * service endpoint is the stub server. Run launches it under mono with its own HOME, TMPDIR and
 * mono registry. Run can be called many times on one instance, and any state the tool keeps in
 * these folders carries over between runs. Exit code and combined output of the last run are kept
 * for assertions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A copy of the tool's build whose service endpoint points at a stub server, run as a user
    /// runs it: mono TfsCreateProject.exe ..., with HOME and the temp folder of its own.
    /// </summary>
    public sealed class ToolRun
    {
        public ToolRun(StubServerProcess server)
        {
            Server = server;
            // Each instance gets a unique root, so tests do not share files.
            Root = Path.Combine(Path.GetTempPath(), "tool-" + Guid.NewGuid().ToString("N"));
            Home = Path.Combine(Root, "home");
            Temp = Path.Combine(Root, "tmp");
            ToolFolder = Path.Combine(Root, "tool");
            Directory.CreateDirectory(Home);
            Directory.CreateDirectory(Temp);
            Directory.CreateDirectory(ToolFolder);

            // The build folder comes from an AssemblyMetadata attribute named "ToolFolder" on the
            // test assembly. Single fails if there is none or more than one.
            string built = typeof(ToolRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ToolFolder").Value;
            // Only files directly in the folder are copied, not subfolders.
            foreach (string file in Directory.GetFiles(built))
            {
                File.Copy(file, Path.Combine(ToolFolder, Path.GetFileName(file)));
            }

            string config = Path.Combine(ToolFolder, "TfsCreateProject.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://localhost:8080/", server.BaseUrl));
        }

        public StubServerProcess Server { get; }

        public string Root { get; }

        public string Home { get; }

        public string Temp { get; }

        public string ToolFolder { get; }

        public string Collection => "/Collection:" + Server.BaseUrl + "tfs/DefaultCollection";

        public int ExitCode { get; private set; }

        public string Output { get; private set; }

        /// <summary>
        /// The tool sees Temp as TMPDIR, so its monitor writes this log inside the run's own
        /// folder.
        /// </summary>
        public string MonitorLog => File.ReadAllText(Path.Combine(Temp, "EQATEC.Analytics.Monitor", "TfsCreateProject.log"));

        public ToolRun Run(string arguments, string input = "", Dictionary<string, string> environment = null)
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(ToolFolder, "TfsCreateProject.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Pointing HOME, TMPDIR and the mono registry into Root keeps runs away from the real
            // user's state. It also keeps that state shared by all runs of this instance.
            startInfo.EnvironmentVariables["HOME"] = Home;
            startInfo.EnvironmentVariables["TMPDIR"] = Temp;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            // These variables are removed so values inherited from the test runner do not reach
            // the tool. Tests that need them pass them in `environment`.
            foreach (string name in new[] { "SYSTEM_DEBUG", "SYSTEM_HOSTTYPE", "SYSTEM_TEAMFOUNDATIONCOLLECTIONURI", "SYSTEM_ACCESSTOKEN" })
            {
                startInfo.EnvironmentVariables.Remove(name);
            }

            // Overrides are applied after the removal, so they can set the removed names again.
            foreach (var variable in environment ?? new Dictionary<string, string>())
            {
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;
            }

            using (Process process = Process.Start(startInfo))
            {
                // Stderr is read asynchronously while stdout is read to the end, so a full stderr
                // pipe cannot block the tool.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                // Closing stdin gives the tool end of input after `input`, so an empty string
                // answers a prompt with nothing.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                // The limit is 120 seconds, and a hung tool fails the test.
                Assert.True(process.WaitForExit(120000), "the tool did not end");
                ExitCode = process.ExitCode;
                // Output is all of stdout followed by all of stderr, not interleaved.
                Output = output + error.Result;
            }

            // Returning the instance allows chains such as Run(...).ExitCode.
            return this;
        }
    }
}
