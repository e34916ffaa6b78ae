using System.Xml.Serialization;

namespace Ozeki.OzML.Commands
{
    /// <summary>The reply of a SendSms command: the ID of the delivery task the SMS was queued under.</summary>
    [XmlRoot("Response")]
    public class OzApi_CommandResult_SendSms : OzApi_CommandResultStandard
    {
        [OzA_Api_Param("SmsId", "ID of the queued SMS.", "a1b2c3", false, false)]
        public string SmsId { get; set; }

        public OzApi_CommandResult_SendSms() { }

        public OzApi_CommandResult_SendSms(OzApi_ResponseCodes code)
            : base(code) { }
    }
}
