// Stand-in for the application web service at /Services/ApplicationService.asmx: a WCF service
// of InternalLibrary's own contract. A start-up registration from a version older than the
// CurrentVersion setting (StubServer.exe.config) gets a message that a newer version is
// available, with the DownloadUrl setting; any other gets no message. Error reports are printed.
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading.Tasks;
using InternalLibrary.ApplicationService;

namespace StubServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class ApplicationService : ApplicationServiceSoap
    {
        public static ServiceHost Start(string prefix)
        {
            var host = new ServiceHost(new ApplicationService());
            host.AddServiceEndpoint(typeof(ApplicationServiceSoap), new BasicHttpBinding(), new Uri(prefix + "Services/ApplicationService.asmx"));
            host.Open();
            return host;
        }

        public RegisterApplicationStartupResponse RegisterApplicationStartup(RegisterApplicationStartupRequest request)
        {
            RegisterApplicationStartupRequestBody body = request.Body;
            Console.WriteLine("application service: RegisterApplicationStartup {0} {1} user {2}", body.applicationName, body.applicationVersion, body.userID);

            Version current = Version.Parse(ConfigurationManager.AppSettings["CurrentVersion"] ?? "1.0.0.0");
            Version caller;
            var result = new RegisterApplicationStartupResult { Messages = new MessageInfo[0] };
            if (Version.TryParse(body.applicationVersion, out caller) && caller < current)
            {
                result.Messages = new[]
                {
                    new MessageInfo
                    {
                        Text = string.Format("A newer version of {0} is available: {1}.", body.applicationName, current),
                        Url = ConfigurationManager.AppSettings["DownloadUrl"],
                    }
                };
            }

            return new RegisterApplicationStartupResponse(new RegisterApplicationStartupResponseBody(result));
        }

        public Task<RegisterApplicationStartupResponse> RegisterApplicationStartupAsync(RegisterApplicationStartupRequest request)
        {
            return Task.FromResult(RegisterApplicationStartup(request));
        }

        public ReportErrorResponse ReportError(ReportErrorRequest request)
        {
            Console.WriteLine("application service: ReportError {0}: {1}", request.Body.applicationName, request.Body.errorMessage);
            return new ReportErrorResponse(new ReportErrorResponseBody());
        }

        public Task<ReportErrorResponse> ReportErrorAsync(ReportErrorRequest request)
        {
            return Task.FromResult(ReportError(request));
        }
    }
}
