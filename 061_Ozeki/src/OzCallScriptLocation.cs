/*
 * Lists the ways the Msg field of a call row can be read: detected automatically, or taken as
 * plain text, an inline OzML script, an OzML path or an OzML id.
 */
using Ozeki.PBX;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace Ozeki
{
    public enum OzCallScriptLocation
    {
        [OzA_NiceTypeName("Detect content in Msg field")]
        Detect,

        [OzA_NiceTypeName("Text to read is in the Msg field")]
        TextInMsg,

        [OzA_NiceTypeName("OzML script is in the Msg field")]
        ScriptInMsg,
        
        [OzA_NiceTypeName("OzML path is in the Msg field")]
        PathInMsg,
        
        [OzA_NiceTypeName("OzML ID is in the Msg field")]
        IDInMsg
    }
}
