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
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "sendSms", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms", IsWrapped = true)]
    public class sendSmsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public EndUserIdentifier[] destinationAddressSet;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string senderName;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string charging;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string message;

        public sendSmsRequest()
        {
        }

        public sendSmsRequest(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, string message)
        {
            this.destinationAddressSet = destinationAddressSet;
            this.senderName = senderName;
            this.charging = charging;
            this.message = message;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "sendSmsResponse", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service", IsWrapped = true)]
    public class sendSmsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string result;

        public sendSmsResponse()
        {
        }

        public sendSmsResponse(string result)
        {
            this.result = result;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "sendSmsLogo", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms", IsWrapped = true)]
    public class sendSmsLogoRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public EndUserIdentifier[] destinationAddressSet;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string senderName;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string charging;

        [MessageBodyMember(Namespace = "", Order = 3)]
        [SoapElement(DataType = "base64Binary")]
        public byte[] image;

        [MessageBodyMember(Namespace = "", Order = 4)]
        public SmsFormat smsFormat;

        public sendSmsLogoRequest()
        {
        }

        public sendSmsLogoRequest(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, byte[] image, SmsFormat smsFormat)
        {
            this.destinationAddressSet = destinationAddressSet;
            this.senderName = senderName;
            this.charging = charging;
            this.image = image;
            this.smsFormat = smsFormat;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "sendSmsLogoResponse", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service", IsWrapped = true)]
    public class sendSmsLogoResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string result;

        public sendSmsLogoResponse()
        {
        }

        public sendSmsLogoResponse(string result)
        {
            this.result = result;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "sendSmsRingToneResponse", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service", IsWrapped = true)]
    public class sendSmsRingToneResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string result;

        public sendSmsRingToneResponse()
        {
        }

        public sendSmsRingToneResponse(string result)
        {
            this.result = result;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "getSmsDeliveryStatus", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms", IsWrapped = true)]
    public class getSmsDeliveryStatusRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string requestIdentifier;

        public getSmsDeliveryStatusRequest()
        {
        }

        public getSmsDeliveryStatusRequest(string requestIdentifier)
        {
            this.requestIdentifier = requestIdentifier;
        }
    }

    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(WrapperName = "getSmsDeliveryStatusResponse", WrapperNamespace = "http://www.csapi.org/wsdl/parlayx/sms/v1_0/service", IsWrapped = true)]
    public class getSmsDeliveryStatusResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public DeliveryStatusType[] result;

        public getSmsDeliveryStatusResponse()
        {
        }

        public getSmsDeliveryStatusResponse(DeliveryStatusType[] result)
        {
            this.result = result;
        }
    }

    [Serializable]
    [GeneratedCode("svcutil", "3.0.4506.30")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://www.csapi.org/schema/parlayx/sms/v1_0")]
    public class DeliveryStatusType
    {
        private EndUserIdentifier destinationAddressField;

        private DeliveryStatus deliveryStatusField;


        public EndUserIdentifier destinationAddress
        {
            get
            {
                return this.destinationAddressField;
            }
            set
            {
                this.destinationAddressField = value;
            }
        }


        public DeliveryStatus deliveryStatus
        {
            get
            {
                return this.deliveryStatusField;
            }
            set
            {
                this.deliveryStatusField = value;
            }
        }
    }
}
