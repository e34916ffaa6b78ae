/*
 * Data-contract enum of camera audio codecs; each member is marked EnumMember so it serializes.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "CameraAudioType", Namespace = "Ozeki.Camera")]
    public enum CameraAudioType
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        G711 = 10,
        [EnumMember]
        G726 = 20
    }
}
