/*
 * Pairs a content-type string with a byte array, serialized through DataContract; the constructor
 * keeps the array by reference and does not copy it.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "InnerBinaryData", Namespace = "Ozeki.Camera")]
    public class InnerBinaryData
    {
        [DataMember]
        public string ContentType { get; private set; }
        [DataMember]
        public byte[] Data { get; private set; }

        public InnerBinaryData()
        {
        }
        public InnerBinaryData(string contentType, byte[] data)
        {
            ContentType = contentType;
            Data = data;
        }
    }
}
