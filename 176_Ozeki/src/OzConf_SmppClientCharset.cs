using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The character set an SMPP client connection prefers (GSM 7-bit or UCS-2) and its policy.
    /// </summary>
    [Serializable, DataContract(Name = "OzConf_SmppClientCharset", Namespace = "Ozeki")]
    public class OzConf_SmppClientCharset : OzConf_Charset
    {
        public OzConf_SmppClientCharset()
        {
            CharacterSet = OzSMSA_Charset.CharsetType.GSM_7bit;
            Policy = OzSMSCharsetEncodingPolicy.Name.BestMatch;
        }
    }
}
