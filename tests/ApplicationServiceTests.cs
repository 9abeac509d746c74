/*
 * Checks that the startup service tells an older client version about a newer release and tells
 * the current version nothing. It calls the stub server's SOAP endpoint twice and then waits for
 * the line the server printed for the older call.
 */
using System;
using System.ServiceModel;
using InternalLibrary.ApplicationService;
using Xunit;

namespace Tests
{
    public class ApplicationServiceTests
    {
        [Fact]
        public void AnOlderVersionIsToldOfTheNewerOneAndTheCurrentVersionIsToldNothing()
        {
            using (var server = new StubServerProcess())
            {
                var client = new ApplicationServiceSoapClient(new BasicHttpBinding(), new EndpointAddress(server.BaseUrl + "Services/ApplicationService.asmx"));

                RegisterApplicationStartupResult older = client.RegisterApplicationStartup("key", "TfsCreateProject", "0.9.0.0", "user", new ArrayOfString { "a" });
                RegisterApplicationStartupResult current = client.RegisterApplicationStartup("key", "TfsCreateProject", "1.0.0.0", "user", new ArrayOfString());
                client.Close();

                MessageInfo message = Assert.Single(older.Messages);
                Assert.Contains("newer version of TfsCreateProject", message.Text);
                Assert.Equal("http://tfstools.example/download", message.Url);
                // Either no array or an empty one is accepted as "no messages" for the current
                // version.
                Assert.True(current.Messages == null || current.Messages.Length == 0);
                // The stub prints the user name twice in this line, and the wait runs after the
                // replies are checked.
                server.WaitForLine("RegisterApplicationStartup TfsCreateProject 0.9.0.0 user user", TimeSpan.FromSeconds(5));
            }
        }
    }
}
