// Stand-in for the Application Insights data collector at /stats: it takes the POSTed
// "sessionData=" form, decodes the payload and prints each event with its metrics and dimensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace StubServer
{
    internal static class Collector
    {
        private const string SessionDataPrefix = "sessionData=";

        public static void Handle(HttpListenerContext context)
        {
            string body = Program.ReadBody(context.Request);
            if (context.Request.HttpMethod != "POST" || !body.StartsWith(SessionDataPrefix))
            {
                Console.WriteLine("stats: refused a request without sessionData");
                Program.Answer(context.Response, 400, "text/plain", "sessionData expected");
                return;
            }

            var serializer = new JavaScriptSerializer();
            var payload = (IDictionary<string, object>)serializer.DeserializeObject(HttpUtility.UrlDecode(body.Substring(SessionDataPrefix.Length)));
            foreach (IDictionary<string, object> beacon in (IEnumerable)payload["transactions"])
            {
                var data = (IDictionary<string, object>)serializer.DeserializeObject((string)beacon["data"]);
                foreach (IDictionary<string, object> eventData in (IEnumerable)data["evt"])
                {
                    Console.WriteLine("stats: event {0} duration={1} metrics[{2}] dimensions[{3}]",
                        eventData["eN"], beacon["d"], Pairs(data, "met"), Pairs(data, "prp"));
                }
            }

            Program.Answer(context.Response, 200, "text/plain", "OK");
        }

        private static string Pairs(IDictionary<string, object> data, string key)
        {
            object pairs;
            if (!data.TryGetValue(key, out pairs))
            {
                return string.Empty;
            }

            return string.Join(" ", ((IEnumerable)pairs).Cast<IDictionary<string, object>>().Select(p => p["pN"] + "=" + p["pV"]));
        }
    }
}
