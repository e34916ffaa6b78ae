/*
 * Holds the single end-marker byte for byte-based framing, which defaults to 3.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_EtxBytes", Namespace = "Ozeki")]
    public class OzConf_P_EtxBytes : OzConf_P
    {
        public byte etx;

        public OzConf_P_EtxBytes()
        {
            this.etx = 3;
        }

        public OzConf_P_EtxBytes(byte etxByte)
            : base(CyneTraStrings.ToHexString(etxByte.ToString()))
        {
            this.etx = etxByte;
        }

        public string Name
        {
            get
            {
                return "etx:" + CyneTraStrings.ToHexString(new[] { this.etx });
            }
        }
    }
}
