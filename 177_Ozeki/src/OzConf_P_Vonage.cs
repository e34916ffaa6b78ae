/*
 * Vonage protocol settings inherited from Nexmo. The API key is re-declared so it is serialized,
 * must not be empty, and appears in the Credentials group of the General tab.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Vonage", Namespace = "Ozeki")]
    class OzConf_P_Vonage : OzConf_P_Nexmo
    {
       [DataMember]
       [OzA_Validator(typeof(OzValidator_NotEmpty))]
       [OzA_Form("ApiKey", Label = "API key", Description = "Please provide your Vonage API credentials.", GroupBox = "Credentials", TabPage = "General", Type = typeof(OzGPC_TextBox))]
       public override string ApiKey { get; set; }
    }
}
