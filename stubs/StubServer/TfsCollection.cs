// Stand-in for a TFS collection at /tfs/DefaultCollection, answering the JSON calls of the TFS
// client library stand-in (stubs/Microsoft.TeamFoundation):
//   GET  _apis/connectionData     the authorised identity (for a bearer token the build's, else the
//                                 account that runs this program), its capabilities, not hosted
//   GET  _apis/process/templates  the templates of ProcessTemplates.xml beside this program
//   POST _apis/projects           queues a project: 409 when its name exists, 400 for an unknown
//                                 templateTypeId or source control; it can be read after
//                                 ProjectVisibleSeconds (StubServer.exe.config), is CreatePending
//                                 until ProjectReadySeconds have passed, then WellFormed
//   GET  _apis/projects/{name}    the project, or 404 until it can be read
// Any other path is not a collection and answers 404. Projects live in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace StubServer
{
    internal static class TfsCollection
    {
        public const string CollectionPath = "/tfs/DefaultCollection/_apis/";

        private static readonly JavaScriptSerializer Serializer = new JavaScriptSerializer();
        private static readonly Dictionary<string, Project> Projects = new Dictionary<string, Project>(StringComparer.OrdinalIgnoreCase);

        public static void Handle(HttpListenerContext context, string api)
        {
            HttpListenerRequest request = context.Request;
            string method = request.HttpMethod;
            string authorization = request.Headers["Authorization"];
            // Any non-empty bearer token is taken as the build identity without being checked,
            // whereas a real TFS server validates the token and refuses an invalid one.
            bool isBuild = authorization != null && authorization.StartsWith("Bearer ") && authorization.Length > "Bearer ".Length;

            if (method == "GET" && api == "connectionData")
            {
                string identity = isBuild ? "Project Collection Build Service (DefaultCollection)" : Environment.UserName;
                Console.WriteLine("tfs: connectionData for {0}", identity);
                Json(context, 200, new { authenticatedUser = new { displayName = identity }, serverCapabilities = "Email", isHosted = false });
            }
            else if (method == "GET" && api == "process/templates")
            {
                Console.WriteLine("tfs: process templates");
                Json(context, 200, Templates().Select(t => new { Name = t.Key, Metadata = t.Value }).ToArray());
            }
            else if (method == "POST" && api == "projects")
            {
                QueueProject(context, Serializer.Deserialize<Project>(Program.ReadBody(request)));
            }
            else if (method == "GET" && api.StartsWith("projects/"))
            {
                // Projects are found only by name here; the real projects API also accepts the
                // project's GUID.
                string name = Uri.UnescapeDataString(api.Substring("projects/".Length));
                Project project;
                lock (Projects)
                {
                    Projects.TryGetValue(name, out project);
                }

                if (project == null || DateTime.UtcNow < project.VisibleAt)
                {
                    Console.WriteLine("tfs: project {0} not found", name);
                    Error(context, 404, "ProjectDoesNotExistWithNameException", "TF200016: The following project does not exist: " + name + ".");
                    return;
                }

                project.State = DateTime.UtcNow >= project.ReadyAt ? "WellFormed" : "CreatePending";
                Console.WriteLine("tfs: project {0} is {1}", project.Name, project.State);
                Json(context, 200, project);
            }
            else
            {
                Console.WriteLine("tfs: not found: {0} {1}", method, request.Url.AbsolutePath);
                Program.Answer(context.Response, 404, "text/plain", "Not found");
            }
        }

        private static void QueueProject(HttpListenerContext context, Project project)
        {
            string sourceControl = Capability(project, "versioncontrol", "sourceControlType");
            string templateTypeId = Capability(project, "processTemplate", "templateTypeId");

            if (sourceControl != "Tfvc" && sourceControl != "Git")
            {
                Console.WriteLine("tfs: refused project {0}: source control '{1}'", project.Name, sourceControl);
                Error(context, 400, "InvalidSourceControlTypeException", "Unknown source control type: " + sourceControl);
                return;
            }

            string template = Templates().Where(t => TemplateTypeId(t.Value) == templateTypeId).Select(t => t.Key).FirstOrDefault();
            if (template == null)
            {
                Console.WriteLine("tfs: refused project {0}: template type '{1}'", project.Name, templateTypeId);
                Error(context, 400, "ProcessTemplateNotFoundException", "TF400500: No process template has the type " + templateTypeId + ".");
                return;
            }

            lock (Projects)
            {
                if (Projects.ContainsKey(project.Name))
                {
                    Console.WriteLine("tfs: refused project {0}: it exists", project.Name);
                    Error(context, 409, "ProjectAlreadyExistsException", "TF200019: The following project already exists on the Team Foundation Server: " + project.Name + ".");
                    return;
                }

                project.State = "CreatePending";
                project.VisibleAt = DateTime.UtcNow.AddSeconds(double.Parse(ConfigurationManager.AppSettings["ProjectVisibleSeconds"] ?? "0"));
                project.ReadyAt = DateTime.UtcNow.AddSeconds(double.Parse(ConfigurationManager.AppSettings["ProjectReadySeconds"] ?? "5"));
                Projects.Add(project.Name, project);
            }

            Console.WriteLine("tfs: queued project {0} ({1}, {2}): {3}", project.Name, sourceControl, template, project.Description);
            // The returned Url is the request's own URL, whereas a real server points it at the
            // queued operation, whose status can be polled there.
            Json(context, 202, new { Id = Guid.NewGuid(), Status = "queued", Url = context.Request.Url.AbsoluteUri });
        }

        private static IEnumerable<KeyValuePair<string, string>> Templates()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProcessTemplates.xml");
            return XDocument.Load(path).Root.Elements("Template")
                .Select(t => new KeyValuePair<string, string>((string)t.Attribute("name"), t.Element("metadata").ToString(SaveOptions.DisableFormatting)));
        }

        private static string TemplateTypeId(string metadata)
        {
            return (string)XElement.Parse(metadata).Element("version").Attribute("type");
        }

        private static string Capability(Project project, string capability, string name)
        {
            Dictionary<string, string> values;
            string value;
            return project.Capabilities != null && project.Capabilities.TryGetValue(capability, out values) && values.TryGetValue(name, out value) ? value : null;
        }

        private static void Error(HttpListenerContext context, int statusCode, string typeKey, string message)
        {
            Json(context, statusCode, new { typeKey, message });
        }

        private static void Json(HttpListenerContext context, int statusCode, object value)
        {
            Program.Answer(context.Response, statusCode, "application/json", Serializer.Serialize(value));
        }

        /// <summary>
        /// Unlike a real project response, this one carries no id, url, revision or visibility.
        /// </summary>
        private class Project
        {
            public string Name { get; set; }

            public string Description { get; set; }

            public Dictionary<string, Dictionary<string, string>> Capabilities { get; set; }

            public string State { get; set; }

            [ScriptIgnore]
            public DateTime VisibleAt { get; set; }

            [ScriptIgnore]
            public DateTime ReadyAt { get; set; }
        }
    }
}
