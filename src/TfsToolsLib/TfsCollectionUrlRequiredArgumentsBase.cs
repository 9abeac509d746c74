using System;
using ConsoleLibrary;

namespace TfsToolsLib
{
    /// <summary>
    /// Argument base that adds a required collection URL option, named Collection with alias c,
    /// typed as Uri, on top of the EULA arguments.
    /// </summary>
    public abstract class TfsCollectionUrlRequiredArgumentsBase : EulaArgumentsBase
    {
        [Parameter("URL of Team Project Collection.", ParameterName = "Collection", Alias = "c", ValueName = "<URL>", Required = true, ExampleUsage = "e.g. http://servername:8080/tfs/collection")]
        public Uri CollectionUrl;
    }
}
