using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings of an HTTP API endpoint (v1 replies).
    /// </summary>
    [DataContract(Name = "OzConf_HttpApi", Namespace = "Ozeki")]
    public class OzConf_HttpApi : OzConf
    {
        /// <summary>
        /// XML replies name their DTD in a DOCTYPE line.
        /// </summary>
        [DataMember]
        public bool IncludeDTDDeclaration { get; set; }
    }
}
