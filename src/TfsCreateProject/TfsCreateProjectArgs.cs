/*
 * Declares the command-line arguments of the project-creation tool, each field filled from the
 * switch described by its Parameter attribute.
 */
using System.ComponentModel;
using ConsoleLibrary;
using TfsToolsLib;

namespace TfsCreateProject
{
    public class TfsCreateProjectArgs
        : TfsCollectionUrlRequiredArgumentsBase
    {
        [Parameter("Name of new team project.", Required = true,
            ParameterName = "Name")]
        public string TeamProjectName;

        [Parameter("Type of initial repository.", Required = true,
            ValueName = "Tfvc|Git", ExampleUsage = "Allowed: Tfvc or Git")]
        public string SourceControl;

        [Parameter("Name of process template.", Required = true,
            Alias = "Process", ValueName = "<name>")]
        public string ProcessTemplate;

        [Parameter("Waits until team project creation has completed.", Required = false)]
        public bool Wait;

        [Parameter("Description for new team project.", Required = false)]
        public string Description = string.Empty;
    }
}
