/*
 * A command-line tool that queues creation of a new team project in a TFS collection and can wait
 * until the project is ready. OnExecute checks the source-control choice, connects to the
 * collection, reads the process templates offered there into a map from name to type ID, and
 * matches the requested template against it. It then queues the project through ProjectHttpClient
 * with version-control and process-template capabilities. With /Wait it polls every three seconds
 * until the project reports WellFormed. Finally it records the template count, name length, source
 * control and template name as telemetry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ConsoleLibrary;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.Core.WebApi;
using TfsToolsLib;

namespace TfsCreateProject
{
    internal class Program
        : TfsToolWithObjectModelBase<TfsCreateProjectArgs>
    {
        private Program()
        {
            // Appended to the base class's help text to list the permission the command needs.
            AdditionalHelpText += "Required permissions:" + Environment.NewLine;
            AdditionalHelpText += "  \"Create new projects\" (on collection level)" +
                                  Environment.NewLine;
        }

        protected override ExitCodes OnExecute()
        {
            SourceControlTypes sourceControl;
            // ToLower makes the choice case-insensitive, so "Git", "GIT" and "git" all select Git;
            // any other value stops the run before connecting.
            switch (Arguments.SourceControl.ToLower())
            {
                case "tfvc":
                    sourceControl = SourceControlTypes.Tfvc;
                    break;
                case "git":
                    sourceControl = SourceControlTypes.Git;
                    break;

                default:
                    WriteWarning("/SourceControl parameter needs to be either TFVC or GIT");
                    return ExitCodes.NothingSucceeded;
            }

            using (var tpc = ConnectToTfsCollection(Arguments.CollectionUrl))
            {
                // Keys are template names as the server reports them, and values are their
                // template type IDs.
                var availableProcessTemplates = GetAvailableProcessTemplates(tpc);

                // retrieve the process id from the name provided through command args (case ignored because we used string.Compare)
                var findTemplate =
                    availableProcessTemplates.FirstOrDefault(
                        p => string.Compare(p.Key, Arguments.ProcessTemplate, true) == 0);

                // process name did not match anything in the list above
                if (string.IsNullOrEmpty(findTemplate.Key) || string.IsNullOrEmpty(findTemplate.Value))
                {
                    WriteWarning("/ProcessTemplate parameter needs to be a valid process template.");
                    WriteWarning("Allowed values: " + string.Join(", ", availableProcessTemplates.Keys));
                    return ExitCodes.NothingSucceeded;
                }

                var templateId = findTemplate.Value;
                WriteVerbose($"Template \"{findTemplate.Key}\" has the Template ID of {templateId}");

                WriteVerbose("Connecting to ProjectHttpClient... ");
                var projectClient = tpc.GetClient<ProjectHttpClient>();
                WriteVerbose("Connected to ProjectHttpClient.");

                var createProject = new TeamProject()
                {
                    Name = Arguments.TeamProjectName,
                    Description = Arguments.Description,
                    Capabilities = new Dictionary<string, Dictionary<string, string>>()
                };

                // The enum's ToString gives "Tfvc" or "Git" as the sourceControlType value.
                createProject.Capabilities.Add("versioncontrol", new Dictionary<string, string>()
                {
                    {"sourceControlType", sourceControl.ToString()}
                });

                createProject.Capabilities.Add("processTemplate", new Dictionary<string, string>()
                {
                    {"templateTypeId", templateId}
                });

                try
                {
                    // Reading Result blocks until the request is queued and wraps any failure in
                    // AggregateException, which is why the filter below inspects InnerException;
                    // any other failure propagates out of OnExecute.
                    var operation = projectClient.QueueCreateProject(createProject);
                    var operationReference = operation.Result;
                    var okString = "Team Project creation job queued successfully.";
                    // With /Wait the queued message stays uncoloured, and the green line is kept
                    // for when the project is ready.
                    if (Arguments.Wait)
                    {
                        WriteLine(okString);
                    }
                    else
                    {
                        WriteLine(ConsoleColor.Green, okString);
                    }
                }
                catch (AggregateException ae)
                when (ae?.InnerException is ProjectAlreadyExistsException)
                {
                    // An existing project with the same name ends the run with NothingSucceeded
                    // instead of throwing.
                    WriteError(ae.InnerException.Message);
                    return ExitCodes.NothingSucceeded;
                }

                // were we requested to wait until team project creation has finished?
                if (Arguments.Wait)
                {
                    WriteLine();
                    Write("Waiting for the new team project to appear...");
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    var state = ProjectState.CreatePending;
                    // The loop ends only when the project reports WellFormed or when an exception
                    // other than ProjectDoesNotExistWithNameException escapes; there is no time
                    // limit.
                    while (state != ProjectState.WellFormed)
                    {
                        // The project may not be retrievable immediately after queuing; until
                        // it is, the loop keeps waiting.
                        try
                        {
                            var existingProject =
                                projectClient.GetProject(Arguments.TeamProjectName).Result;

                            state = existingProject.State;
                        }
                        catch (AggregateException ae)
                        when (ae?.InnerException is ProjectDoesNotExistWithNameException)
                        {
                        }
                        // The delay also runs after the check that sees WellFormed, so waiting
                        // always lasts at least three seconds.
                        Task.Delay(3000).Wait(); //wait three seconds
                        Write(".");
                    }
                    stopWatch.Stop();
                    WriteLine(" done. Time elapsed: " + stopWatch.Elapsed.ToString());
                    WriteLine();

                    // Convert.ToInt64 rounds to the nearest whole second, with ties going to even:
                    // 62.5 seconds becomes 62, and 63.7 becomes 64.
                    Analytics.TrackValue($"{ExeNameWithoutExtension}.ElapsedSeconds",
                        Convert.ToInt64(stopWatch.Elapsed.TotalSeconds));

                    WriteLine(ConsoleColor.Green,
                        $"Your new team project \"{Arguments.TeamProjectName}\" " +
                        "is now ready to be used.");
                }

                Analytics.TrackValue($"{ExeNameWithoutExtension}.AvailableProcessTemplates", availableProcessTemplates.Count);
                Analytics.TrackValue($"{ExeNameWithoutExtension}.ProjectNameLength", Arguments.TeamProjectName.Length);
                Analytics.TrackFeatureUsage($"{ExeNameWithoutExtension}.SourceControl.{sourceControl.ToString()}");
                // findTemplate.Key holds the server's spelling of the name, not the casing typed
                // on the command line.
                Analytics.TrackFeatureUsage($"{ExeNameWithoutExtension}.ProcessTemplate.{findTemplate.Key}");

                WriteLine();
                return ExitCodes.Success;
            }
        }

        private Dictionary<string, string> GetAvailableProcessTemplates(TfsTeamProjectCollection tpc)
        {
            var availableProcessTemplates = new Dictionary<string, string>();
            WriteVerbose("Connecting to IProcessTemplates... ");
            var templateService = tpc.GetService<IProcessTemplates>();
            WriteVerbose("Connected to IProcessTemplates.");

            foreach (var template in templateService.TemplateHeaders())
            {
                // Dictionary.Add throws ArgumentException if two templates share a name.
                availableProcessTemplates.Add(template.Name, GetTemplateIdForProcessTemplate(template.Metadata));
            }
            return availableProcessTemplates;
        }

        private string GetTemplateIdForProcessTemplate(string metadata)
        {
            var document = new XmlDocument();
            document.LoadXml(metadata);
            // Reads the type attribute of the first version element under the metadata root; if
            // that node is missing, SelectSingleNode returns null and reading Value throws
            // NullReferenceException.
            return document.SelectSingleNode("/metadata/version[1]/@type").Value;
        }


        private static void Main(string[] args)
        {
            // Builds the tool and hands control to the inherited Run.
            new Program().Run();
        }
    }
}
