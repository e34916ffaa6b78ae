/*
 * Turns an incoming JSON object into the matching Android SMS PDU subclass: ReadJson loads the
 * whole object, create picks the subclass from its "action" field, and the serializer then fills
 * that instance's properties from the same JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ozeki {
    /// <summary>
    /// Android SMS PDU JSON converter implementation
    /// </summary>
    internal class AndroidSMSPDUConverter : JsonConverter {

        public override bool CanConvert(Type objectType) {
            // Exact type equality, so this converter does not match types derived from
            // OzPDU_AndroidSMS.
            return (objectType == typeof(OzPDU_AndroidSMS));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // The object is buffered whole so "action" can be read before the concrete type is
            // chosen.
            JObject jObject = JObject.Load(reader);
            
            OzPDU_AndroidSMS ozPDU_AndroidSMS = create(jObject);
            // A second reader over the buffered object fills the chosen subclass.
            serializer.Populate(jObject.CreateReader(), ozPDU_AndroidSMS);
            return ozPDU_AndroidSMS;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // Only reading is supported.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Constructs the PDU by the given JSON object
        /// </summary>
        /// <param name="jObject">JSON object</param>
        /// <returns>Parsed PDU</returns>
        private OzPDU_AndroidSMS create(JObject jObject) { 
            String action = (String) jObject.Property("action");
            // Case-sensitive mapping: for example, "keepalive_resp" yields
            // OzPDU_AndroidSMS_KeepaliveResp. Any value not listed throws.
            switch(action) {
                case "login":
                    return new OzPDU_AndroidSMS_Login();
                case "login_resp":
                    return new OzPDU_AndroidSMS_LoginResp();
                case "sms":
                    return new OzPDU_AndroidSMS_SMS();
                case "sms_resp":
                    return new OzPDU_AndroidSMS_SMSResp();
                case "deliveryreport":
                    return new OzPDU_AndroidSMS_DeliveryReport();
                case "deliveryreport_resp":
                    return new OzPDU_AndroidSMS_DeliveryReportResp();
                case "keepalive":
                    return new OzPDU_AndroidSMS_Keepalive();
                case "keepalive_resp":
                    return new OzPDU_AndroidSMS_KeepaliveResp();
                default:
                    throw new Exception("Unknown 'action' field: " + action);
            }
        }
    }
}
