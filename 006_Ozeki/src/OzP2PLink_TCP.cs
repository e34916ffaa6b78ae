/*
 * Marks a stored P2P link as TCP; it adds nothing to OzP2PLink, and OzLinkManager_TCP registers
 * itself as this type's default manager.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Network link")]
    [OzA_Icon("OzIcon_tech_support/016-antenna.svg")]
    [OzA_Description("This is a link to another node in the chat network. Outgoing connections are maintained and treated as permanents. Incoming connections are temporary.")]
    [DataContract(Name = "OzP2PLink_TCP", Namespace = "Ozeki")]
    public class OzP2PLink_TCP : OzP2PLink
    {      
    }
}
