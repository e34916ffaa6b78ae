/*
 * Holds service_type as a plain string field, adding only its description.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Service type")]
    public class OzSmpp_ServiceType : OzSmpp_PDUFieldString
    {
        public OzSmpp_ServiceType() { }
        public OzSmpp_ServiceType(string value) { Value = value; }

        public override string GetDescription() {
            return "The service_type parameter can be used to indicate the SMS Application service associated with the message. Specifying the service_type allows the ESME to avail of enhanced messaging services such as “replace by service_type” or to control the teleservice used on the air interface. ";
        }
    }
}
