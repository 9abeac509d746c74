// Stand-in for the servers that the tool talks to, for use on this machine only:
//   /stats                          the Application Insights data collector (Collector.cs)
//   /Services/ApplicationService.asmx  the application web service (ApplicationService.cs)
//   /tfs/DefaultCollection          a TFS collection (TfsCollection.cs)
// Start it with: mono StubServer.exe [http://localhost:8080/]
// It prints a line for each request that it handles.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace StubServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            if (!prefix.EndsWith("/"))
            {
                prefix += "/";
            }

            // The WCF service host listens on every address of the port, so this listener does
            // too; both then share one socket.
            var uri = new Uri(prefix);
            var listener = new HttpListener();
            listener.Prefixes.Add(uri.Scheme + "://*:" + uri.Port + "/");
            listener.Start();
            ApplicationService.Start(prefix);
            Console.WriteLine("StubServer listening on " + prefix);

            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                    Answer(context.Response, 500, "text/plain", e.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path.Equals("/stats", StringComparison.OrdinalIgnoreCase))
            {
                Collector.Handle(context);
            }
            else if (path.StartsWith(TfsCollection.CollectionPath, StringComparison.OrdinalIgnoreCase))
            {
                TfsCollection.Handle(context, path.Substring(TfsCollection.CollectionPath.Length));
            }
            else
            {
                Console.WriteLine("not found: " + context.Request.HttpMethod + " " + path);
                Answer(context.Response, 404, "text/plain", "Not found");
            }
        }

        internal static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        internal static void Answer(HttpListenerResponse response, int statusCode, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
