/*
 * Connects tools to a Team Foundation project collection through the client object model. At
 * startup it decides whether to hook Dev14AssemblyResolver and then hands on to the base startup.
 * When an exception is shown, it prints setup hints before the base exception output. Subclasses
 * call ConnectToTfsCollection, which first tries to reuse a build's OAuth token when the build
 * environment variables point at the same collection, and otherwise falls back to default
 * credentials with interactive prompting. The installed client version and the kind of server
 * reached are reported through verbose output and Analytics feature tracking.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using BaseLibrary;
using ConsoleLibrary;
using InternalLibrary;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;

namespace TfsToolsLib
{
    public abstract class TfsToolWithObjectModelBase<T> : TfsToolsBase<T> where T : EulaArgumentsBase, new()
    {
        /// <summary>
        /// The parameterless constructor chains to the other one with a fixed default AnalyticsType
        /// value.
        /// </summary>
        public TfsToolWithObjectModelBase()
            : this(AnalyticsType.TelerikAnalytics)
        {
        }

        public TfsToolWithObjectModelBase(AnalyticsType type)
            : base(type)
        {
        }

        /// <summary>
        /// Resolver is skipped under a debugger or when Team Foundation DLLs sit beside the
        /// executable, so those copies load instead of the installed ones.
        /// </summary>
        protected override void OnStartingUp(CancelEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                WriteVerbose("Note: Assembly Resolver logic is turned off (as debugger is attached).");
            }
            else if (Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "Microsoft.TeamFoundation.*.dll").Length != 0)
            {
                WriteVerbose("Note: Assembly Resolver logic is turned off (as local TFS DLLs are present).");
            }
            else if (Dev14AssemblyResolver.Setup())
            {
                WriteVerbose("Note: Assembly Resolver is active.");
                foreach (string searchPath in Dev14AssemblyResolver.AssemblySearchPaths)
                {
                    WriteVerbose("  Found path: " + searchPath);
                }
            }
            else
            {
                // Startup is not cancelled here; e is passed to the base unchanged.
                WriteWarning("Could not detect VS 2015 installation directory (is VS 2015 installed?).");
            }

            // The resolver must be hooked before the base startup runs, in case later startup code
            // touches the client libraries.
            base.OnStartingUp(e);
        }

        protected override void ShowException(Exception ex)
        {
            // Exact type checks, so subclasses of these exceptions get no hint.
            if (ex.GetType() == typeof(FileNotFoundException) && ex.Message.Contains("Microsoft.TeamFoundation"))
            {
                // Reached only when the message of the missing file names a
                // Microsoft.TeamFoundation assembly; other missing files get just the base output.
                WriteWarning("Please make sure VS 2015 is installed on your computer.");
            }
            else if (ex.GetType() == typeof(TeamFoundationServiceUnavailableException) && ex.Message.Contains("ISCCProvider"))
            {
                // The ISCCProvider text in the message is what selects these hints about a wrong
                // collection URL.
                WriteWarning("Please make sure the URL to our TFS collection is correct.");
                WriteWarning("If you are using VS Team Services,  make sure to add the collection name.");
                WriteWarning("Example: https://<account>.visualstudio.com/DefaultCollection/");
            }

            // The hints come first, and the base output runs for every exception, whether it got a
            // hint or not.
            base.ShowException(ex);
        }

        /// <summary>
        /// Prefers the build's OAuth token when running inside a build against the same collection;
        /// otherwise connects with default credentials and allows an interactive prompt.
        /// </summary>
        protected TfsTeamProjectCollection ConnectToTfsCollection(Uri tfsCollectionUrl)
        {
            // Version printing is best effort and must not block connecting.
            OnError.ResumeNext(() => PrintInstalledTfsApiVersion());

            // Stays null unless the build-token path below succeeds, and that null decides whether
            // the default-credential connection is made.
            TfsTeamProjectCollection collection = null;

            // Each nested check that fails only writes a verbose note and falls through to the
            // default connection, without throwing.
            if (GetIfRunningAsTfsBuild())
            {
                string buildCollectionUri = Environment.GetEnvironmentVariable("SYSTEM_TEAMFOUNDATIONCOLLECTIONURI");
                if (string.IsNullOrEmpty(buildCollectionUri))
                {
                    WriteVerbose("Running as part of TFS Build, but SYSTEM_TEAMFOUNDATIONCOLLECTIONURI is not set.");
                }
                else
                {
                    Uri buildCollectionUrl;
                    if (!Uri.TryCreate(buildCollectionUri, UriKind.Absolute, out buildCollectionUrl))
                    {
                        WriteVerbose("Running as part of TFS Build, but SYSTEM_TEAMFOUNDATIONCOLLECTIONURI does not contain valid URL.");
                    }
                    else
                    {
                        string requestedUrl = tfsCollectionUrl.ToString();
                        string buildUrl = buildCollectionUrl.ToString();
                        if (!requestedUrl.EndsWith("/"))
                        {
                            requestedUrl += "/";
                        }
                        if (!buildUrl.EndsWith("/"))
                        {
                            buildUrl += "/";
                        }

                        if (string.Compare(requestedUrl, buildUrl, true) != 0)
                        {
                            WriteVerbose("Running as part of TFS Build, but CollectionURI ist different [" + buildCollectionUri + "].");
                        }
                        else
                        {
                            // The token is read only after the collection URLs matched, so it is
                            // only ever passed to the collection the build itself points at.
                            string accessToken = Environment.GetEnvironmentVariable("SYSTEM_ACCESSTOKEN");
                            if (string.IsNullOrEmpty(accessToken))
                            {
                                WriteVerbose("Running as part of TFS Build, but SYSTEM_ACCESSTOKEN is not set.");
                            }
                            else
                            {
                                WriteLine("Running as part of TFS Build - reusing OAuth Token.");
                                TfsClientCredentials oauthCredentials = new OAuthTokenCredential(accessToken);
                                // Uses the URL as requested, before the DefaultCollection rewrite
                                // below.
                                collection = new TfsTeamProjectCollection(tfsCollectionUrl, oauthCredentials);
                                Analytics.TrackFeatureUsage(ExeNameWithoutExtension + ".ConnectViaOAuthToken");
                            }
                        }
                    }
                }
            }

            if (tfsCollectionUrl.Host.ToLower().Contains("visualstudio.com") && !tfsCollectionUrl.AbsolutePath.ToLower().StartsWith("/defaultcollection"))
            {
                WriteVerbose("Fixed VSTS URL by appending /DefaultCollection.");
                Analytics.TrackFeatureUsage(ExeNameWithoutExtension + ".VstsAppendUrlFix");
                tfsCollectionUrl = new UriBuilder(tfsCollectionUrl) { Path = "/DefaultCollection" }.Uri;
            }

            // Built on every call but only used when no OAuth collection was created; the true
            // argument selects default credentials, and AllowInteractive lets a prompt appear.
            TfsClientCredentials credentials = new TfsClientCredentials(true);
            credentials.AllowInteractive = true;

            // The OAuth collection is not checked with EnsureAuthenticated here, so a bad token
            // surfaces at the AuthorizedIdentity read below.
            if (collection == null)
            {
                WriteVerbose("Connecting to TFS: " + tfsCollectionUrl);
                collection = new TfsTeamProjectCollection(tfsCollectionUrl, credentials);
                collection.EnsureAuthenticated();
            }

            WriteVerbose("Connected to TFS as " + collection.AuthorizedIdentity.DisplayName);
            WriteVerbose(string.Format("TFS server capabilities: {0}; Hosted TFS = {1}.", collection.ServerCapabilities, collection.IsHostedServer));
            // Hosted and on-premises servers are recorded under separate feature names, prefixed
            // with the executable name.
            Analytics.TrackFeatureUsage(ExeNameWithoutExtension + (collection.IsHostedServer ? ".IsHostedServer" : ".IsOnPremServer"));

            return collection;
        }

        private void PrintInstalledTfsApiVersion()
        {
            // CodeBase is a file URI; LocalPath turns it into a path FileVersionInfo accepts.
            string clientAssemblyPath = new Uri(typeof(TfsTeamProjectCollection).Assembly.GetName().CodeBase).LocalPath;
            // The file version of the loaded client assembly is looked up in Dev14VersionNumbers
            // to get a name; an empty result means there was no match.
            string fileVersion = FileVersionInfo.GetVersionInfo(clientAssemblyPath).FileVersion;
            string versionName = Dev14VersionNumbers.GetVersionName(fileVersion);

            if (string.IsNullOrEmpty(versionName))
            {
                WriteVerbose("Microsoft.TeamFoundation.Client.dll version: " + fileVersion);
                // Dots are replaced so the version forms a single feature name, e.g.
                // TfsApiVersion.14_0_99.
                Analytics.TrackFeatureUsage("TfsApiVersion." + fileVersion.Replace(".", "_"));
                return;
            }

            WriteVerbose(string.Format("Microsoft.TeamFoundation.Client.dll version: {0} ({1})", fileVersion, versionName));
            // A matched version is tracked by its name instead of by the dotted number.
            Analytics.TrackFeatureUsage("TfsApiVersion." + versionName);
        }

        /// <summary>
        /// Reads SYSTEM_HOSTTYPE; if it is unset or empty, the result is false.
        /// </summary>
        private static bool GetIfRunningAsTfsBuild()
        {
            string hostType = Environment.GetEnvironmentVariable("SYSTEM_HOSTTYPE");
            // Only an exact, case-insensitive "build" host type counts.
            return !string.IsNullOrEmpty(hostType) && string.Compare(hostType, "build", true) == 0;
        }
    }
}
