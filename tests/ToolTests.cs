/*
 * Runs the real tool end to end against the stub server, one fresh StubServerProcess and ToolRun
 * per test. Each test checks the exit code and console output, the lines the stub printed for
 * requests it received, and the local monitor log. In these tests, exit code 0 is success, 2 is an
 * argument parsing error, and 100 is a refusal after parsing: a bad value, an existing name, no
 * consent, or a failed connection. Several tests run the tool more than once on one ToolRun,
 * relying on the state it keeps in its private folders between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class ToolTests
    {
        /// <summary>
        /// This is shorter than the stub's 30 second startup wait. It only bounds waiting for lines
        /// after the tool has already exited.
        /// </summary>
        private static readonly TimeSpan Soon = TimeSpan.FromSeconds(10);

        [Fact]
        public void CreatesAProjectWithTheChosenSourceControlTemplateAndDescription()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                // Upper-case GIT and lower-case scrum are accepted, and the server line shows them
                // as Git and Scrum.
                tool.Run($"{tool.Collection} /Name:Alpha /SourceControl:GIT /Process:scrum /Description:First /AcceptEula");

                Assert.Equal(0, tool.ExitCode);
                Assert.Contains("TfsCreateProject v1.0.0.0", tool.Output);
                Assert.Contains("Team Project creation job queued successfully.", tool.Output);
                server.WaitForLine("tfs: queued project Alpha (Git, Scrum): First", Soon);
                server.WaitForLine("RegisterApplicationStartup TfsCreateProject 1.0.0.0", Soon);
                // The chosen template is tracked as a feature named after it.
                Assert.Contains("feature TfsCreateProject.ProcessTemplate.Scrum", tool.MonitorLog);
            }
        }

        [Fact]
        public void WaitsUntilTheProjectIsReadyAndRecordsTheTime()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                // With /Wait, the stub first reports the project as not found and later as
                // WellFormed, and the tool then reports the elapsed time.
                tool.Run($"{tool.Collection} /Name:Beta /SourceControl:tfvc /Process:Agile /Wait /AcceptEula");

                Assert.Equal(0, tool.ExitCode);
                Assert.Contains("Waiting for the new team project to appear...", tool.Output);
                // Checks only that the elapsed time begins with 00:00:, that is, under one minute.
                Assert.Contains("done. Time elapsed: 00:00:", tool.Output);
                Assert.Contains("Your new team project \"Beta\" is now ready to be used.", tool.Output);
                server.WaitForLine("tfs: project Beta not found", Soon);
                server.WaitForLine("tfs: project Beta is WellFormed", Soon);
                Assert.Contains("value TfsCreateProject.ElapsedSeconds = ", tool.MonitorLog);
            }
        }

        [Fact]
        public void RefusesAnUnknownSourceControlOrTemplateAndAnExistingName()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);

                // The source control value is checked before any connection, so the stub receives
                // no connectionData request.
                tool.Run($"{tool.Collection} /Name:Gamma /SourceControl:svn /Process:Scrum /AcceptEula");
                Assert.Equal(100, tool.ExitCode);
                Assert.Contains("/SourceControl parameter needs to be either TFVC or GIT", tool.Output);
                Assert.DoesNotContain(server.Lines, l => l.Contains("connectionData"));

                // This run and the ones after it omit /AcceptEula but use the same ToolRun, and so
                // the same HOME, as the first run.
                tool.Run($"{tool.Collection} /Name:Gamma /SourceControl:Git /Process:Waterfall");
                Assert.Equal(100, tool.ExitCode);
                Assert.Contains("Allowed values: Agile, CMMI, Scrum", tool.Output);

                Assert.Equal(0, tool.Run($"{tool.Collection} /Name:Gamma /SourceControl:Git /Process:CMMI").ExitCode);
                // "gamma" in lower case is refused as an existing name after "Gamma" was created,
                // so the name check ignores case.
                tool.Run($"{tool.Collection} /Name:gamma /SourceControl:Git /Process:CMMI");
                Assert.Equal(100, tool.ExitCode);
                Assert.Contains("already exists", tool.Output);
            }
        }

        [Fact]
        public void ShowsHelpAndRefusesBadArguments()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);

                // Help exits with 0, unlike the parsing errors below, which exit with 2.
                tool.Run("/?");
                Assert.Equal(0, tool.ExitCode);
                Assert.Contains("Creates a team project on a Team Foundation Server collection", tool.Output);
                Assert.Contains("Usage: TfsCreateProject /Collection:<URL> /Name:<value>", tool.Output);
                Assert.Contains("/ProcessTemplate:<name>  (alias /Process)", tool.Output);
                Assert.Contains("Required permissions:", tool.Output);

                // Each key is an argument string and each value is text the output must contain:
                // no arguments, an unknown parameter, a missing /Name, and a /c:... collection
                // value without a URL scheme.
                var refusals = new Dictionary<string, string>
                {
                    { "", "No parameters passed in." },
                    { $"{tool.Collection} /Name:X /SourceControl:Git /Process:Scrum /Colour:red", "Unrecognized parameter: /Colour:red" },
                    { $"{tool.Collection} /SourceControl:Git /Process:Scrum", "Please specify a value for parameter: /Name" },
                    { "/c:tfs/DefaultCollection /Name:X /SourceControl:Git /Process:Scrum", "Parameter has wrong format: /c:tfs/DefaultCollection" },
                };
                foreach (var refusal in refusals)
                {
                    tool.Run(refusal.Key);
                    Assert.Equal(2, tool.ExitCode);
                    Assert.Contains(refusal.Value, tool.Output);
                }
            }
        }

        [Fact]
        public void AsksForConsentUntilItIsAcceptedAndThenRemembersIt()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                string arguments = $"{tool.Collection} /Name:Delta /SourceControl:Git /Process:Scrum";

                // "n" refuses the prompt, and empty input (stdin closed at once) is refused in the
                // same way with exit code 100.
                foreach (string answer in new[] { "n\n", "" })
                {
                    tool.Run(arguments, answer);
                    Assert.Equal(100, tool.ExitCode);
                    Assert.Contains("Do you accept the licence agreement?", tool.Output);
                    Assert.Contains("The licence agreement was not accepted", tool.Output);
                }

                // Nothing reached the stub's TFS side while consent was refused.
                Assert.DoesNotContain(server.Lines, l => l.Contains("tfs:"));
                // Answering "y" succeeds. The next run, with a new name and no answer, gets no
                // prompt, so the acceptance is stored in this ToolRun's private state.
                Assert.Equal(0, tool.Run(arguments, "y\n").ExitCode);
                tool.Run(arguments.Replace("Delta", "Epsilon"));
                Assert.Equal(0, tool.ExitCode);
                Assert.DoesNotContain("Do you accept", tool.Output);
            }
        }

        [Fact]
        public void SystemDebugTurnsOnVerboseOutput()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                // SYSTEM_DEBUG=true turns on verbose output without /Verbose.
                tool.Run($"{tool.Collection} /Name:Zeta /SourceControl:Git /Process:Scrum /AcceptEula", environment: new Dictionary<string, string> { { "SYSTEM_DEBUG", "true" } });

                Assert.Equal(0, tool.ExitCode);
                Assert.Contains("Verbose mode activated (%SYSTEM_DEBUG% was set)", tool.Output);
                Assert.Contains("Microsoft.TeamFoundation.Client.dll version: 14.0.24720 (2015.1)", tool.Output);
                Assert.Contains("Connected to TFS as " + Environment.UserName, tool.Output);
                Assert.Contains("Template \"Scrum\" has the Template ID of", tool.Output);
            }
        }

        [Fact]
        public void InsideABuildConnectsWithTheBuildsToken()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                // The build's collection URI differs from tool.Collection in letter case and has a
                // trailing slash, yet the tool still reuses the build's token.
                tool.Run($"{tool.Collection} /Name:Eta /SourceControl:Git /Process:Scrum /AcceptEula /Verbose", environment: new Dictionary<string, string>
                {
                    { "SYSTEM_HOSTTYPE", "Build" },
                    { "SYSTEM_TEAMFOUNDATIONCOLLECTIONURI", server.BaseUrl + "TFS/defaultcollection/" },
                    { "SYSTEM_ACCESSTOKEN", "build-token" },
                });

                Assert.Equal(0, tool.ExitCode);
                Assert.Contains("Running as part of TFS Build - reusing OAuth Token.", tool.Output);
                Assert.Contains("Connected to TFS as Project Collection Build Service", tool.Output);
                Assert.Contains("feature TfsCreateProject.ConnectViaOAuthToken", tool.MonitorLog);
            }
        }

        [Fact]
        public void AFailureIsShownWithItsHintTrackedAndReported()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                // The collection path tfs/Other differs from the tfs/DefaultCollection the other
                // tests use, and the run fails. The failure shows a hint, is tracked in the
                // monitor log, and is reported through ReportError to the stub.
                tool.Run($"/Collection:{server.BaseUrl}tfs/Other /Name:Theta /SourceControl:Git /Process:Scrum /AcceptEula");

                Assert.Equal(100, tool.ExitCode);
                Assert.Contains("Please make sure the URL to our TFS collection is correct.", tool.Output);
                Assert.Contains("The service ISCCProvider was not found at this URL.", tool.Output);
                Assert.Contains("exception Microsoft.TeamFoundation.TeamFoundationServiceUnavailableException", tool.MonitorLog);
                server.WaitForLine("ReportError TfsCreateProject: Microsoft.TeamFoundation.TeamFoundationServiceUnavailableException", Soon);
            }
        }

        [Fact]
        public void AVisualStudioUrlWithoutACollectionGetsDefaultCollection()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                // http_proxy sends the request for the external host to the stub. The stub logs
                // the appended /DefaultCollection path as not found, and the exit code is not
                // checked.
                tool.Run("/Collection:http://acme.visualstudio.com/ /Name:Iota /SourceControl:Git /Process:Agile /AcceptEula /Verbose", environment: new Dictionary<string, string> { { "http_proxy", server.BaseUrl } });

                Assert.Contains("Fixed VSTS URL by appending /DefaultCollection.", tool.Output);
                Assert.Contains("Connecting to TFS: http://acme.visualstudio.com/DefaultCollection", tool.Output);
                server.WaitForLine("not found: GET /DefaultCollection/_apis/connectionData", Soon);
            }
        }

        [Fact]
        public void WithoutTheClientLibraryBesideItTheToolLooksUpVisualStudioInTheRegistry()
        {
            using (var server = new StubServerProcess())
            {
                var tool = new ToolRun(server);
                string library = Directory.CreateDirectory(Path.Combine(tool.Root, "lib")).FullName;
                // The client assemblies are moved out of the tool folder, and MONO_PATH lets mono
                // still load them from lib.
                foreach (string file in Directory.GetFiles(tool.ToolFolder, "Microsoft.TeamFoundation.*"))
                {
                    File.Move(file, Path.Combine(library, Path.GetFileName(file)));
                }

                var environment = new Dictionary<string, string> { { "MONO_PATH", library } };
                string arguments = $"{tool.Collection} /Name:Kappa /SourceControl:Git /Process:Scrum /AcceptEula /Verbose";
                tool.Run(arguments, environment: environment);
                Assert.Equal(0, tool.ExitCode);
                // With no registry value the tool prints this note but still exits with 0.
                Assert.Contains("Could not detect VS 2015 installation directory (is VS 2015 installed?).", tool.Output);

                // The path under Root/registry matches the MONO_REGISTRY_PATH that ToolRun sets,
                // so the tool reads this values.xml as the InstallDir registry value.
                string values = Directory.CreateDirectory(Path.Combine(tool.Root, "registry", "LocalMachine", "software", "microsoft", "visualstudio", "14.0")).FullName;
                File.WriteAllText(Path.Combine(values, "values.xml"), "<values><value name=\"InstallDir\" type=\"string\">/opt/vs/IDE</value></values>");
                tool.Run(arguments.Replace("Kappa", "Lambda"), environment: environment);
                Assert.Equal(0, tool.ExitCode);
                Assert.Contains("Note: Assembly Resolver is active.", tool.Output);
                // The found path joins /opt/vs/IDE with a backslash-separated suffix.
                Assert.Contains("  Found path: /opt/vs/IDE/CommonExtensions\\Microsoft\\TeamFoundation\\Team Explorer", tool.Output);
            }
        }
    }
}
