using System.Xml.Serialization;

namespace Ozeki.OzML.Commands
{
    /// <summary>The reply of a SendEmail command: the ID of the delivery task the e-mail was queued under.</summary>
    [XmlRoot("Response")]
    public class OzApi_CommandResult_SendEmail : OzApi_CommandResultStandard
    {
        [OzA_Api_Param("EmailId", "ID of the queued e-mail.", "a1b2c3", false, false)]
        public string EmailId { get; set; }

        public OzApi_CommandResult_SendEmail() { }

        public OzApi_CommandResult_SendEmail(OzApi_ResponseCodes code)
            : base(code) { }
    }
}
