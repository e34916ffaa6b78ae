using System.Diagnostics;
using System.Xml.Serialization;
using System.ServiceModel;

namespace prireFen
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SmsNotificationBindingClient : System.ServiceModel.ClientBase<SmsNotificationBinding>, SmsNotificationBinding {
        
        public SmsNotificationBindingClient()
        {
        }
        
        public SmsNotificationBindingClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }
        
        public SmsNotificationBindingClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public SmsNotificationBindingClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public SmsNotificationBindingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }
        
        notifySmsReceptionResponse SmsNotificationBinding.notifySmsReception(notifySmsReceptionRequest request)
        {
            return base.Channel.notifySmsReception(request);
        }
        
        public void notifySmsReception(string registrationIdentifier, string smsServiceActivationNumber, EndUserIdentifier senderAddress, string message)
        {
            notifySmsReceptionRequest inValue = new notifySmsReceptionRequest();
            inValue.registrationIdentifier = registrationIdentifier;
            inValue.smsServiceActivationNumber = smsServiceActivationNumber;
            inValue.senderAddress = senderAddress;
            inValue.message = message;
            ((SmsNotificationBinding)(this)).notifySmsReception(inValue);
        }
    }
}
