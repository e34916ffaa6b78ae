/*
 * Makes a SIP parameter storable as a data contract. It re-exposes Name and Value with `new` so
 * they can carry DataMember, and it converts to and from the library's SIPParam by copying the
 * name and value.
 */
using Ozeki.VoIP;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    [DataContract(Name = "OzSipAddressParam", Namespace = "Ozeki.PBX")]
    public class OzSipAddressParam : SIPParam
    {
        [DataMember]
        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        [DataMember]
        public new string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }

        public OzSipAddressParam()
        {

        }

        public OzSipAddressParam(string name, string value)
            : base(name, value)
        {
        }
    }

    public static class OzSipContactParamEx
    {
        /// <summary>
        /// Builds a plain SIPParam, dropping the derived type, for example to hand to library code.
        /// </summary>
        public static SIPParam ToSipParam(this OzSipAddressParam param)
        {
            return new SIPParam(param.Name, param.Value);
        }

        public static OzSipAddressParam ToSipAddressParam(this SIPParam param)
        {
            return new OzSipAddressParam(param.Name, param.Value);
        }
    }
}
