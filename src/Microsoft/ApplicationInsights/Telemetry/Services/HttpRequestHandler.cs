/*
 * Builds and sends the form-encoded POST that carries serialized telemetry to the collector.
 * ConvertToDataCollectionServerFormat produces the body, and FireHttpPostRequest writes it and
 * returns the request. GetResponse must then be called to complete the request and release the
 * response.
 */
namespace Microsoft.ApplicationInsights.Telemetry.Services
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web;

    internal class HttpRequestHandler : IHttpRequestHandler
    {
        private const string SessionDataPrefix = "sessionData=";
        private const string WebRequestContentType = "application/x-www-form-urlencoded";
        private readonly Func<Uri, WebRequest> _webRequestCreator;

        public HttpRequestHandler()
            : this(WebRequest.Create)
        {
        }

        /// <summary>
        /// The creator function decides how a WebRequest is built for a URI; the public constructor
        /// uses WebRequest.Create.
        /// </summary>
        protected HttpRequestHandler(Func<Uri, WebRequest> webRequestCreator)
        {
            this._webRequestCreator = webRequestCreator;
        }

        public string ConvertToDataCollectionServerFormat(string webRequestData)
        {
            // For example, null gives just "sessionData=". Otherwise the whole JSON is
            // URL-encoded, so characters such as & and = cannot split the form field.
            return SessionDataPrefix + (webRequestData != null ? HttpUtility.UrlEncode(webRequestData) : string.Empty);
        }

        public WebRequest FireHttpPostRequest(Uri collectorUri, string webRequestBody, string authorizationHeader)
        {
            var webRequest = this._webRequestCreator(collectorUri);
            webRequest.Method = "POST";
            webRequest.Headers[HttpRequestHeader.Authorization] = authorizationHeader;
            webRequest.ContentType = WebRequestContentType;
            webRequest.Proxy = WebRequest.DefaultWebProxy; 
            var requestBuffer = Encoding.UTF8.GetBytes(webRequestBody);
            // ContentLength is the UTF-8 byte count, not the string length, and must be set before
            // the request stream is opened.
            webRequest.ContentLength = requestBuffer.Length;
            using (var stream = webRequest.GetRequestStream()) 
            {
                stream.Write(requestBuffer, 0, requestBuffer.Length);
            }

            return webRequest;
        }

        public void GetResponse(WebRequest webRequest)
        {
            using (var webResponse = webRequest.GetResponse())
            {
                // The type check skips responses that are not HTTP, and the status is only
                // formatted when information tracing is on.
                if (Logger.Instance.IsInformationTracingOn && webResponse is HttpWebResponse)
                {
                    var httpResponse = (HttpWebResponse)webResponse;
                    Logger.Instance.TraceInformation("HttpStatusCode = {0}, HttpResponse = {1}", (int)httpResponse.StatusCode, httpResponse.StatusDescription);
                }
            }
        }
    }
}
