/*
 * Holds one serializable flag that switches multi-window mode in the client settings.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    internal class OzConf_MyOzekiClientSettings
    {
        [DataMember]
        public bool isMultiWindowModeEnabled {get; set;}
    }
}
