// Stand-in for the TFS client library: the collection and its credentials (see TfsHttp.cs).
using System;
using System.Net;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Server;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// The credentials of the user who runs the program.
    /// </summary>
    public class TfsClientCredentials
    {
        private readonly bool _useDefaultCredentials;

        public TfsClientCredentials(bool useDefaultCredentials)
        {
            _useDefaultCredentials = useDefaultCredentials;
        }

        /// <summary>
        /// Whether a prompt may ask for credentials; a command-line run has none to show.
        /// </summary>
        public bool AllowInteractive { get; set; }

        internal virtual void Apply(HttpWebRequest request)
        {
            request.UseDefaultCredentials = _useDefaultCredentials;
        }
    }

    /// <summary>
    /// An OAuth access token, such as a build's, sent as a bearer token.
    /// </summary>
    public class OAuthTokenCredential : TfsClientCredentials
    {
        private readonly string _accessToken;

        public OAuthTokenCredential(string accessToken)
            : base(false)
        {
            _accessToken = accessToken;
        }

        internal override void Apply(HttpWebRequest request)
        {
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _accessToken;
        }
    }

    /// <summary>
    /// A connection to a team project collection; what the server says of the connection is read
    /// when it is first needed.
    /// </summary>
    public class TfsTeamProjectCollection : IDisposable
    {
        private ConnectionData _connectionData;

        public TfsTeamProjectCollection(Uri uri, TfsClientCredentials credentials)
        {
            Uri = uri;
            Credentials = credentials;
        }

        public Uri Uri { get; }

        public TfsClientCredentials Credentials { get; }

        public TeamFoundationIdentity AuthorizedIdentity
        {
            get { return new TeamFoundationIdentity(ConnectionData.authenticatedUser["displayName"]); }
        }

        public ServerCapabilities ServerCapabilities
        {
            get { return (ServerCapabilities)Enum.Parse(typeof(ServerCapabilities), ConnectionData.serverCapabilities); }
        }

        public bool IsHostedServer
        {
            get { return ConnectionData.isHosted; }
        }

        private ConnectionData ConnectionData
        {
            get
            {
                EnsureAuthenticated();
                return _connectionData;
            }
        }

        public void EnsureAuthenticated()
        {
            if (_connectionData == null)
            {
                _connectionData = TfsHttp.Get<ConnectionData>(Uri, Credentials, "connectionData");
            }
        }

        public T GetService<T>() where T : class
        {
            return typeof(T) == typeof(IProcessTemplates) ? (T)(object)new ProcessTemplates(this) : null;
        }

        public T GetClient<T>() where T : class
        {
            return typeof(T) == typeof(ProjectHttpClient) ? (T)(object)new ProjectHttpClient(Uri, Credentials) : null;
        }

        public void Dispose()
        {
        }
    }
}
