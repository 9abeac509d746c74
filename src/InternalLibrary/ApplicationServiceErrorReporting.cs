using BaseLibrary;
using InternalLibrary.ApplicationService;

namespace InternalLibrary
{
    /// <summary>
    /// Reports a tool's errors to the application web service whose endpoint the application's
    /// configuration names; a service that can't be reached is passed over.
    /// </summary>
    public class ApplicationServiceErrorReporting : IErrorReporting
    {
        private readonly string _applicationKey;
        private readonly string _applicationName;

        public ApplicationServiceErrorReporting(string applicationKey, string applicationName)
        {
            _applicationKey = applicationKey;
            _applicationName = applicationName;
        }

        public void ReportError(string errorMessage)
        {
            OnError.ResumeNext(() =>
            {
                var client = new ApplicationServiceSoapClient();
                try
                {
                    client.ReportError(_applicationKey, _applicationName, errorMessage, string.Empty);
                    client.Close();
                }
                finally
                {
                    client.Abort();
                }
            });
        }
    }
}
