using ConsoleLibrary;

namespace TfsToolsLib
{
    /// <summary>
    /// Argument base that adds a required server URL option, named Server with alias s, kept as a
    /// plain string.
    /// </summary>
    public abstract class TfsServerUrlRequiredArgumentsBase : EulaArgumentsBase
    {
        [Parameter("URL of Team Foundation Server.", ParameterName = "Server", Alias = "s", ValueName = "<URL>", Required = true, ExampleUsage = "e.g. http://servername:8080/tfs")]
        public string ServerUrl;
    }
}
