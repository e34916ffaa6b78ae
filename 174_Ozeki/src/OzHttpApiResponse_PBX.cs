/*
 * Result returned by PBX HTTP actions, carrying a numeric code and a message.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzHttpApiResponse_PBX : OzApi_CommandResultStandard
    {
        public int Code;
        public string Message;

    }
}
