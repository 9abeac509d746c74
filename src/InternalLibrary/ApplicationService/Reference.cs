using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace InternalLibrary.ApplicationService
{
    [Serializable]
    [DataContract(Name = "MessageInfo", Namespace = "http://services.example/Services/ApplicationService.asmx")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public class MessageInfo : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private string TextField;

        private int IconField;

        [OptionalField]
        private string UrlField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        [DataMember(EmitDefaultValue = false)]
        public string Text
        {
            get { return TextField; }
            set
            {
                if (!ReferenceEquals(TextField, value))
                {
                    TextField = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        [DataMember(IsRequired = true, Order = 1)]
        public int Icon
        {
            get { return IconField; }
            set
            {
                if (!IconField.Equals(value))
                {
                    IconField = value;
                    RaisePropertyChanged("Icon");
                }
            }
        }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string Url
        {
            get { return UrlField; }
            set
            {
                if (!ReferenceEquals(UrlField, value))
                {
                    UrlField = value;
                    RaisePropertyChanged("Url");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DebuggerStepThrough]
    [MessageContract(IsWrapped = false)]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class RegisterApplicationStartupRequest
    {
        [MessageBodyMember(Name = "RegisterApplicationStartup", Namespace = "http://services.example/Services/ApplicationService.asmx", Order = 0)]
        public RegisterApplicationStartupRequestBody Body;

        public RegisterApplicationStartupRequest()
        {
        }

        public RegisterApplicationStartupRequest(RegisterApplicationStartupRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://services.example/Services/ApplicationService.asmx")]
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class RegisterApplicationStartupRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string apiKey;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string applicationName;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string applicationVersion;

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string userID;

        [DataMember(EmitDefaultValue = false, Order = 4)]
        public ArrayOfString contextParameters;

        public RegisterApplicationStartupRequestBody()
        {
        }

        public RegisterApplicationStartupRequestBody(string apiKey, string applicationName, string applicationVersion, string userID, ArrayOfString contextParameters)
        {
            this.apiKey = apiKey;
            this.applicationName = applicationName;
            this.applicationVersion = applicationVersion;
            this.userID = userID;
            this.contextParameters = contextParameters;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class RegisterApplicationStartupResponse
    {
        [MessageBodyMember(Name = "RegisterApplicationStartupResponse", Namespace = "http://services.example/Services/ApplicationService.asmx", Order = 0)]
        public RegisterApplicationStartupResponseBody Body;

        public RegisterApplicationStartupResponse()
        {
        }

        public RegisterApplicationStartupResponse(RegisterApplicationStartupResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract(Namespace = "http://services.example/Services/ApplicationService.asmx")]
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class RegisterApplicationStartupResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public RegisterApplicationStartupResult RegisterApplicationStartupResult;

        public RegisterApplicationStartupResponseBody()
        {
        }

        public RegisterApplicationStartupResponseBody(RegisterApplicationStartupResult RegisterApplicationStartupResult)
        {
            this.RegisterApplicationStartupResult = RegisterApplicationStartupResult;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(IsWrapped = false)]
    public class ReportErrorRequest
    {
        [MessageBodyMember(Name = "ReportError", Namespace = "http://services.example/Services/ApplicationService.asmx", Order = 0)]
        public ReportErrorRequestBody Body;

        public ReportErrorRequest()
        {
        }

        public ReportErrorRequest(ReportErrorRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [DataContract(Namespace = "http://services.example/Services/ApplicationService.asmx")]
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ReportErrorRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string applicationKey;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string applicationName;

        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string errorMessage;

        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string traceMessages;

        public ReportErrorRequestBody()
        {
        }

        public ReportErrorRequestBody(string applicationKey, string applicationName, string errorMessage, string traceMessages)
        {
            this.applicationKey = applicationKey;
            this.applicationName = applicationName;
            this.errorMessage = errorMessage;
            this.traceMessages = traceMessages;
        }
    }

    [MessageContract(IsWrapped = false)]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ReportErrorResponse
    {
        [MessageBodyMember(Name = "ReportErrorResponse", Namespace = "http://services.example/Services/ApplicationService.asmx", Order = 0)]
        public ReportErrorResponseBody Body;

        public ReportErrorResponse()
        {
        }

        public ReportErrorResponse(ReportErrorResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DataContract]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ReportErrorResponseBody
    {
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class ApplicationServiceSoapClient : ClientBase<ApplicationServiceSoap>, ApplicationServiceSoap
    {
        public ApplicationServiceSoapClient()
        {
        }

        public ApplicationServiceSoapClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public ApplicationServiceSoapClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ApplicationServiceSoapClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ApplicationServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        RegisterApplicationStartupResponse ApplicationServiceSoap.RegisterApplicationStartup(RegisterApplicationStartupRequest request)
        {
            return Channel.RegisterApplicationStartup(request);
        }

        public RegisterApplicationStartupResult RegisterApplicationStartup(string apiKey, string applicationName, string applicationVersion, string userID, ArrayOfString contextParameters)
        {
            RegisterApplicationStartupRequest request = new RegisterApplicationStartupRequest(
                new RegisterApplicationStartupRequestBody(apiKey, applicationName, applicationVersion, userID, contextParameters));
            RegisterApplicationStartupResponse response = ((ApplicationServiceSoap)this).RegisterApplicationStartup(request);
            return response.Body.RegisterApplicationStartupResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<RegisterApplicationStartupResponse> ApplicationServiceSoap.RegisterApplicationStartupAsync(RegisterApplicationStartupRequest request)
        {
            return Channel.RegisterApplicationStartupAsync(request);
        }

        public Task<RegisterApplicationStartupResponse> RegisterApplicationStartupAsync(string apiKey, string applicationName, string applicationVersion, string userID, ArrayOfString contextParameters)
        {
            RegisterApplicationStartupRequest request = new RegisterApplicationStartupRequest(
                new RegisterApplicationStartupRequestBody(apiKey, applicationName, applicationVersion, userID, contextParameters));
            return ((ApplicationServiceSoap)this).RegisterApplicationStartupAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ReportErrorResponse ApplicationServiceSoap.ReportError(ReportErrorRequest request)
        {
            return Channel.ReportError(request);
        }

        public void ReportError(string applicationKey, string applicationName, string errorMessage, string traceMessages)
        {
            ReportErrorRequest request = new ReportErrorRequest(
                new ReportErrorRequestBody(applicationKey, applicationName, errorMessage, traceMessages));
            ((ApplicationServiceSoap)this).ReportError(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<ReportErrorResponse> ApplicationServiceSoap.ReportErrorAsync(ReportErrorRequest request)
        {
            return Channel.ReportErrorAsync(request);
        }

        public Task<ReportErrorResponse> ReportErrorAsync(string applicationKey, string applicationName, string errorMessage, string traceMessages)
        {
            ReportErrorRequest request = new ReportErrorRequest(
                new ReportErrorRequestBody(applicationKey, applicationName, errorMessage, traceMessages));
            return ((ApplicationServiceSoap)this).ReportErrorAsync(request);
        }
    }
}
