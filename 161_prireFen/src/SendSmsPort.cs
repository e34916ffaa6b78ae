using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;

namespace prireFen
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="sendSmsRingTone", WrapperNamespace="http://www.csapi.org/wsdl/parlayx/sms", IsWrapped=true)]
    public class sendSmsRingToneRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public EndUserIdentifier[] destinationAddressSet;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string senderName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string charging;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public string ringtone;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public SmsFormat smsFormat;
        
        public sendSmsRingToneRequest()
        {
        }

        public sendSmsRingToneRequest(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, string ringtone, SmsFormat smsFormat)
        {
            this.destinationAddressSet = destinationAddressSet;
            this.senderName = senderName;
            this.charging = charging;
            this.ringtone = ringtone;
            this.smsFormat = smsFormat;
        }
    }

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SendSmsPortClient : System.ServiceModel.ClientBase<SendSmsPort>, SendSmsPort {
        
        public SendSmsPortClient() {
        }
        
        public SendSmsPortClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SendSmsPortClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SendSmsPortClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SendSmsPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sendSmsResponse SendSmsPort.sendSms(sendSmsRequest request) {
            return base.Channel.sendSms(request);
        }
        
        public string sendSms(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, string message) {
            sendSmsRequest inValue = new sendSmsRequest();
            inValue.destinationAddressSet = destinationAddressSet;
            inValue.senderName = senderName;
            inValue.charging = charging;
            inValue.message = message;
            sendSmsResponse retVal = ((SendSmsPort)(this)).sendSms(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sendSmsLogoResponse SendSmsPort.sendSmsLogo(sendSmsLogoRequest request) {
            return base.Channel.sendSmsLogo(request);
        }
        
        public string sendSmsLogo(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, byte[] image, SmsFormat smsFormat) {
            sendSmsLogoRequest inValue = new sendSmsLogoRequest();
            inValue.destinationAddressSet = destinationAddressSet;
            inValue.senderName = senderName;
            inValue.charging = charging;
            inValue.image = image;
            inValue.smsFormat = smsFormat;
            sendSmsLogoResponse retVal = ((SendSmsPort)(this)).sendSmsLogo(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        sendSmsRingToneResponse SendSmsPort.sendSmsRingTone(sendSmsRingToneRequest request) {
            return base.Channel.sendSmsRingTone(request);
        }
        
        public string sendSmsRingTone(EndUserIdentifier[] destinationAddressSet, string senderName, string charging, string ringtone, SmsFormat smsFormat) {
            sendSmsRingToneRequest inValue = new sendSmsRingToneRequest();
            inValue.destinationAddressSet = destinationAddressSet;
            inValue.senderName = senderName;
            inValue.charging = charging;
            inValue.ringtone = ringtone;
            inValue.smsFormat = smsFormat;
            sendSmsRingToneResponse retVal = ((SendSmsPort)(this)).sendSmsRingTone(inValue);
            return retVal.result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        getSmsDeliveryStatusResponse SendSmsPort.getSmsDeliveryStatus(getSmsDeliveryStatusRequest request) {
            return base.Channel.getSmsDeliveryStatus(request);
        }
        
        public DeliveryStatusType[] getSmsDeliveryStatus(string requestIdentifier) {
            getSmsDeliveryStatusRequest inValue = new getSmsDeliveryStatusRequest();
            inValue.requestIdentifier = requestIdentifier;
            getSmsDeliveryStatusResponse retVal = ((SendSmsPort)(this)).getSmsDeliveryStatus(inValue);
            return retVal.result;
        }
    }
}
