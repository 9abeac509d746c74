using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace InternalLibrary.ApplicationService
{
    /// <summary>
    /// The application web service: the tools register their start-up, and get messages back,
    /// and report their errors. Under Mono only the plain operations work in a client.
    /// </summary>
    [ServiceContract(Namespace = ServiceNamespace.Value, ConfigurationName = "ApplicationServiceSoap")]
    public interface ApplicationServiceSoap
    {
        [OperationContract(Action = ServiceNamespace.Value + "/RegisterApplicationStartup")]
        RegisterApplicationStartupResponse RegisterApplicationStartup(RegisterApplicationStartupRequest request);

        [OperationContract(Action = ServiceNamespace.Value + "/RegisterApplicationStartup")]
        Task<RegisterApplicationStartupResponse> RegisterApplicationStartupAsync(RegisterApplicationStartupRequest request);

        [OperationContract(Action = ServiceNamespace.Value + "/ReportError")]
        ReportErrorResponse ReportError(ReportErrorRequest request);

        [OperationContract(Action = ServiceNamespace.Value + "/ReportError")]
        Task<ReportErrorResponse> ReportErrorAsync(ReportErrorRequest request);
    }

    internal static class ServiceNamespace
    {
        public const string Value = "http://services.example/Services/ApplicationService.asmx";
    }

    [CollectionDataContract(Name = "ArrayOfString", Namespace = ServiceNamespace.Value, ItemName = "string")]
    public class ArrayOfString : List<string>
    {
    }

    /// <summary>
    /// What the service answers a start-up registration with: the messages to show the user.
    /// </summary>
    [DataContract(Name = "RegisterApplicationStartupResult", Namespace = ServiceNamespace.Value)]
    public class RegisterApplicationStartupResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public MessageInfo[] Messages { get; set; }
    }
}
