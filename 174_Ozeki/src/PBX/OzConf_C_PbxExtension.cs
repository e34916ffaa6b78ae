/*
 * Serializable configuration base for PBX extensions, adding only its own data contract name.
 */
using System.Runtime.Serialization;
using Ozeki.OzAttribute;

namespace Ozeki.PBX
{
    [DataContract(Name = "OzConf_C_PbxExtension", Namespace = "Ozeki.PBX")]
    public class OzConf_C_PbxExtension : OzConf_C
    {
        public OzConf_C_PbxExtension()
        {
        }
    }
}
