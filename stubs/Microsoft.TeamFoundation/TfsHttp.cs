// Stand-in for the TFS client library (Microsoft.TeamFoundation.Client.dll), which no registry
// serves: only the members that TfsToolsLib and TfsCreateProject call. Every call goes over HTTP
// to the collection URL that it was given, as JSON under <collection>/_apis/...; nothing is
// answered inside the client. stubs/StubServer serves a collection at /tfs/DefaultCollection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.TeamFoundation.Core.WebApi;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// The JSON requests to a collection, and the client's exceptions for the answers that fail.
    /// </summary>
    internal static class TfsHttp
    {
        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();

        public static T Get<T>(Uri collectionUri, TfsClientCredentials credentials, string apiPath)
        {
            return Send<T>(collectionUri, credentials, "GET", apiPath, null);
        }

        public static T Post<T>(Uri collectionUri, TfsClientCredentials credentials, string apiPath, object body)
        {
            return Send<T>(collectionUri, credentials, "POST", apiPath, Serializer.Serialize(body));
        }

        private static T Send<T>(Uri collectionUri, TfsClientCredentials credentials, string method, string apiPath, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(collectionUri.AbsoluteUri.TrimEnd('/') + "/_apis/" + apiPath);
            request.Method = method;
            request.Accept = "application/json";
            credentials.Apply(request);

            try
            {
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json";
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return Serializer.Deserialize<T>(ReadToEnd(response));
                }
            }
            catch (WebException e)
            {
                throw ToClientException(collectionUri, e);
            }
        }

        private static Exception ToClientException(Uri collectionUri, WebException e)
        {
            var response = e.Response as HttpWebResponse;
            if (response == null)
            {
                return new TeamFoundationServiceUnavailableException(string.Format("TF400324: Team Foundation services are not available from server {0}. Technical information (for administrator): {1}", collectionUri, e.Message), e);
            }

            ServiceError error = null;
            string text = ReadToEnd(response);
            if (response.ContentType != null && response.ContentType.StartsWith("application/json"))
            {
                error = Serializer.Deserialize<ServiceError>(text);
            }

            if (error == null)
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return new TeamFoundationServiceUnavailableException(string.Format("TF400324: Team Foundation services are not available from server {0}. The service ISCCProvider was not found at this URL.", collectionUri), e);
                }

                return new TeamFoundationServerException(string.Format("{0} ({1}): {2}", (int)response.StatusCode, response.StatusDescription, text), e);
            }

            if (error.typeKey == "ProjectAlreadyExistsException")
            {
                return new ProjectAlreadyExistsException(error.message);
            }

            if (error.typeKey == "ProjectDoesNotExistWithNameException")
            {
                return new ProjectDoesNotExistWithNameException(error.message);
            }

            return new TeamFoundationServerException(error.message, e);
        }

        private static string ReadToEnd(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private class ServiceError
        {
            public string typeKey { get; set; }

            public string message { get; set; }
        }
    }

    internal class ConnectionData
    {
        public Dictionary<string, string> authenticatedUser { get; set; }

        public string serverCapabilities { get; set; }

        public bool isHosted { get; set; }
    }
}
