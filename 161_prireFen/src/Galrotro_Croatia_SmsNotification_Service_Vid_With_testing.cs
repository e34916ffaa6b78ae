using System;
using ozConnectionAPI;
using System.ServiceModel;
using System.Web.Services;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace prireFen
{
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "notifySmsReception", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms", IsWrapped = true)]
    public class notifySmsReceptionRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string registrationIdentifier;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string smsServiceActivationNumber;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public EndUserIdentifier senderAddress;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string message;

        public notifySmsReceptionRequest()
        {
        }

        public notifySmsReceptionRequest(string registrationIdentifier, string smsServiceActivationNumber, EndUserIdentifier senderAddress, string message)
        {
            this.registrationIdentifier = registrationIdentifier;
            this.smsServiceActivationNumber = smsServiceActivationNumber;
            this.senderAddress = senderAddress;
            this.message = message;
        }
    }

    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "notifySmsReceptionResponse", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms", IsWrapped = true)]
    public class notifySmsReceptionResponse
    {

        public notifySmsReceptionResponse()
        {
        }
    }

    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(Namespace = "http://www.csapi.org/wsdl/parlayx/sms", ConfigurationName = "SmsNotificationService")]
    [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
    public interface SmsNotificationService
    {
        [OperationContract(Action = "", ReplyAction = "*")]
        notifySmsReceptionResponse notifySmsReception(notifySmsReceptionRequest request);
    }



    [Serializable]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [XmlType(Namespace = "http://www.csapi.org/schema/parlayx/sms/v1_0")]
    public enum SmsFormat
    {
        UCS2,
        UTF8,
        ASCII,
    }

    [Serializable]
    [GeneratedCode("svcutil", "3.0.4506.30")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://www.csapi.org/schema/parlayx/common/v1_0")]
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    public class EndUserIdentifier
    {
        private string valueField;


        [SoapElement(DataType = "anyURI")]
        [System.Runtime.Serialization.DataMember]
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

}
