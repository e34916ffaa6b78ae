/*
 * Adds no behaviour to OzC_SMSClient and only carries serialization and user-interface attributes:
 * a data contract name, icons, a display name, a description, a form header, and a known-type
 * entry for OzConf_C_SMSClient_UCP.
 */
using Ozeki;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The KnownType entry lets a data contract serializer accept an OzConf_C_SMSClient_UCP value
    /// wherever this class's members are serialized.
    /// </summary>
    [DataContract(Name = "OzC_SMSClientIP", Namespace = "Ozeki")]
    [OzA_Icon("OzSMSClient_SMPP.svg", Mini16x16 = "RadioTower_top_menu.svg")]
    [OzA_NiceTypeName("Ineterne SMS", ShortName = "IP SMS")]
    [OzA_Description("Please select the IP SMS connection that allows you to send SMS over the Internet.",
                     DescriptionTitle = "IP SMS connections (SMS)",
                     Order = -985)]
    [OzA_FormHeader(DescriptionLabel = "Please select the IP SMS connection that allows you to send SMS over the Internet.", GroupBoxWidth = "500px")]
    [KnownType(typeof(OzConf_C_SMSClient_UCP))]
    public class OzC_SMSClientIP : OzC_SMSClient
    {
        #region CONSTRUCTORS
        //------------------------------------------------------------------------------
        public OzC_SMSClientIP()
            : base()
        {
        }
        #endregion
    }
}
