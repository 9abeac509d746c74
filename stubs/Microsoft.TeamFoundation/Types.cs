// Stand-in for the TFS client library: the types of its other namespaces (see TfsHttp.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServerException : Exception
    {
        public TeamFoundationServerException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    public class TeamFoundationServiceUnavailableException : TeamFoundationServerException
    {
        public TeamFoundationServiceUnavailableException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}

namespace Microsoft.TeamFoundation.Common
{
    [Flags]
    public enum ServerCapabilities
    {
        None = 0,
        Email = 1,
        Vsts = 2
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    public class TeamFoundationIdentity
    {
        public TeamFoundationIdentity(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}

namespace Microsoft.TeamFoundation.Server
{
    public interface IProcessTemplates
    {
        TemplateHeader[] TemplateHeaders();
    }

    public class TemplateHeader
    {
        public string Name { get; set; }

        public string Metadata { get; set; }
    }

    internal class ProcessTemplates : IProcessTemplates
    {
        private readonly TfsTeamProjectCollection _collection;

        public ProcessTemplates(TfsTeamProjectCollection collection)
        {
            _collection = collection;
        }

        public TemplateHeader[] TemplateHeaders()
        {
            return TfsHttp.Get<TemplateHeader[]>(_collection.Uri, _collection.Credentials, "process/templates");
        }
    }
}

namespace Microsoft.TeamFoundation.Core.WebApi
{
    public enum ProjectState
    {
        New,
        CreatePending,
        WellFormed,
        Deleting
    }

    public enum SourceControlTypes
    {
        Tfvc,
        Git
    }

    public class TeamProject
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public Dictionary<string, Dictionary<string, string>> Capabilities { get; set; }

        public ProjectState State { get; set; }
    }

    public class OperationReference
    {
        public Guid Id { get; set; }

        public string Status { get; set; }

        public string Url { get; set; }
    }

    public class ProjectAlreadyExistsException : TeamFoundationServerException
    {
        public ProjectAlreadyExistsException(string message)
            : base(message)
        {
        }
    }

    public class ProjectDoesNotExistWithNameException : TeamFoundationServerException
    {
        public ProjectDoesNotExistWithNameException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The projects of a collection; each call runs as a task, whose failure comes wrapped in an
    /// AggregateException when its Result is read.
    /// </summary>
    public class ProjectHttpClient
    {
        private readonly Uri _collectionUri;
        private readonly TfsClientCredentials _credentials;

        /// <summary>
        /// Internal here, whereas the real ProjectHttpClient has public constructors that take a
        /// base URI and credentials.
        /// </summary>
        internal ProjectHttpClient(Uri collectionUri, TfsClientCredentials credentials)
        {
            _collectionUri = collectionUri;
            _credentials = credentials;
        }

        public Task<OperationReference> QueueCreateProject(TeamProject projectToCreate)
        {
            return Task.Run(() => TfsHttp.Post<OperationReference>(_collectionUri, _credentials, "projects", projectToCreate));
        }

        public Task<TeamProject> GetProject(string id)
        {
            // Only an id string is taken; the real GetProject also has optional
            // includeCapabilities and includeHistory arguments.
            return Task.Run(() => TfsHttp.Get<TeamProject>(_collectionUri, _credentials, "projects/" + Uri.EscapeDataString(id)));
        }
    }
}
