namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.Net;

    /// <summary>
    /// Tells apart the upload failures that trying again cannot mend.
    /// </summary>
    internal static class FatalExceptionHandler
    {
        /// <summary>
        /// True when the collector cannot be reached at all, when it refuses the request itself
        /// (a 4xx answer), or for a failure that is not a network failure; a timeout, a dropped
        /// connection or a server error (5xx) is worth another try.
        /// </summary>
        public static bool IsFatalNetworkException(Exception exception)
        {
            var webException = exception as WebException;
            if (webException == null)
            {
                return true;
            }

            switch (webException.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure:
                    return true;
                case WebExceptionStatus.ProtocolError:
                    return IsClientError(webException);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when the next cached files would fail the same way: the collector cannot be
        /// reached or fails itself. A request that the collector refuses (a 4xx answer) concerns
        /// that one file, so the upload goes on with the next.
        /// </summary>
        public static bool IsFatalForContinuingFileUpload(Exception exception)
        {
            var webException = exception as WebException;
            return webException != null && !(webException.Status == WebExceptionStatus.ProtocolError && IsClientError(webException));
        }

        private static bool IsClientError(WebException webException)
        {
            var response = webException.Response as HttpWebResponse;
            int statusCode = response != null ? (int)response.StatusCode : 0;
            return statusCode >= 400 && statusCode < 500;
        }
    }
}
