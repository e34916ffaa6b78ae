/*
 * Data-contract enum of camera video codecs, with None as the zero value.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "CameraVideoType", Namespace = "Ozeki.Camera")]
    public enum CameraVideoType
    {
        None = 0,
        H264 = 10,
        MPEG4 = 30
    }
}
