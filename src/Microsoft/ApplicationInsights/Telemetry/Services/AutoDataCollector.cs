namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System.Collections.Specialized;
    using System.Web;

    /// <summary>
    /// Helper class to auto-collect known information to simplify overall usage of metrics framework.
    /// </summary>
    internal static class AutoDataCollector
    {
        /// <summary>
        /// Language variables key.
        /// </summary>
        private const string LanguageKey = "HTTP_ACCEPT_LANGUAGE";

        /// <summary>
        /// Ip address variable key.
        /// </summary>
        private const string IpAddressKey = "REMOTE_ADDR";

        /// <summary>
        /// User agent (browser) variable key.
        /// </summary>
        private const string UserAgentKey = "HTTP_USER_AGENT";

        /// <summary>
        /// Populates client properties.
        /// </summary>
        /// <param name="configurations"> A set of Server analytics configurations used to verify if auto fill process is enabled.</param>
        /// <param name="naturalDimensions">A set of client properties that are going to be populated.</param>
        public static void PopulateClientProperties(Configurations configurations, NaturalDimensions naturalDimensions)
        {
            // Outside a web request this uses an empty collection, so nothing is set.
            PopulateClientProperties(configurations, naturalDimensions, GetServerVariables());
        }

        /// <summary>
        /// Populates client properties.
        /// </summary>
        /// <param name="configurations"> A set of Server analytics configurations used to verify if auto fill process is enabled.</param>
        /// <param name="naturalDimensions">A set of client properties that are going to be populated.</param>
        /// <param name="serverVariables">A set of server variables used to retrieved information to populate client properties.</param>
        public static void PopulateClientProperties(Configurations configurations, NaturalDimensions naturalDimensions, NameValueCollection serverVariables)
        {
            // Nothing is filled unless auto-fill is enabled and the service is started and
            // enabled; the IP address additionally needs its own switch.
            if (configurations.AutoFillClientPropertiesFromRequest && configurations.IsStartedAndEnabled())
            {
                // record client ip address
                if (configurations.CollectClientIPAddress)
                {
                    SetIpAddress(naturalDimensions, serverVariables);
                }

                // Language and user agent are collected whenever auto-fill is on; only the IP
                // address has a separate switch.
                SetLanguage(naturalDimensions, serverVariables);
                SetUserAgent(naturalDimensions, serverVariables);
            }
        }

        /// <summary>
        /// Populate set user agent based on server variable.
        /// </summary>
        /// <param name="naturalDimensions"> The set of client properties that is going to be populated with the user agent information.</param>
        /// <param name="serverVariables">The set of server variables that will be used to obtain the user agent.</param>
        private static void SetUserAgent(NaturalDimensions naturalDimensions, NameValueCollection serverVariables)
        {
            string userAgent = serverVariables[UserAgentKey];

            // A missing variable leaves the existing value untouched; an empty string still
            // overwrites it.
            if (userAgent != null)
            {
                naturalDimensions.UserAgent = userAgent;

                DebuggerLogger.Instance.LogDebugMessage(DebugOutputFormatStrings.AutoCollectionFromUserAgent, naturalDimensions.UserAgent);
            }
        }

        /// <summary>
        /// Populate set language based on server variable.
        /// </summary>
        /// <param name="naturalDimensions">The set of client properties that is going to be populated with the language information.</param>
        /// <param name="serverVariables">The set of server variables that will be used to obtain the language.</param>
        private static void SetLanguage(NaturalDimensions naturalDimensions, NameValueCollection serverVariables)
        {
            string language = serverVariables[LanguageKey];
            if (language != null)
            {
                naturalDimensions.Language = language;

                DebuggerLogger.Instance.LogDebugMessage(
                    DebugOutputFormatStrings.ClientLanguageAutoCollected, 
                    naturalDimensions.Language);
            }
        }

        /// <summary>
        /// Populate set ip address based on server variable.
        /// </summary>
        /// <param name="naturalDimensions">The set of client properties that is going to be populated with the IP address information.</param>
        /// <param name="serverVariables">The set of server variables that will be used to obtain the IP address.</param>
        private static void SetIpAddress(NaturalDimensions naturalDimensions, NameValueCollection serverVariables)
        {
            string ipAddress = serverVariables[IpAddressKey];
            if (ipAddress != null)
            {
                naturalDimensions.ClientIPAddress = ipAddress;

                DebuggerLogger.Instance.LogDebugMessage(
                    DebugOutputFormatStrings.ClientIPAddressAutoCollected, 
                    naturalDimensions.ClientIPAddress);
            }
        }

        /// <summary>
        /// Gets server variables if web context is present; otherwise, it returns an empty collection.
        /// </summary>
        /// <returns> A collection of server variables.</returns>
        private static NameValueCollection GetServerVariables()
        {
            NameValueCollection serverVariables = null;

            try
            {
                if (HttpContext.Current != null)
                {
                    // Reading Request can throw HttpException where the request is not available,
                    // for example during application start; that case is logged.
                    serverVariables = HttpContext.Current.Request.ServerVariables;
                }
            }
            catch (HttpException e)
            {
                Logger.Instance.TraceError("Unable to get server variables. {0}", e);
            }

            // Never null, so the setters can index into it without checks.
            return serverVariables ?? new NameValueCollection();
        }
    }
}
