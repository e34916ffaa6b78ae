/*
 * Holds an optional start marker and the end marker used for text framing. By default there is no
 * start marker and the end marker is CR LF. The parameterized constructor names the config after
 * the hex form of its end marker.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_P_Etx", Namespace = "Ozeki")]
    public class OzConf_P_Etx : OzConf_P
    {
        public string stx;

        public string etx;

        public OzConf_P_Etx()
        {
            this.stx = null;
            this.etx = "\r\n";
        }

        public OzConf_P_Etx(string etxstring)
            : base(CyneTraStrings.ToHexString(etxstring))
        {
            this.stx = null;
            this.etx = etxstring;
        }

        public string Name
        {
            get
            {
                return "etx:" + CyneTraStrings.ToHexString(this.etx);
            }
        }
    }
}
