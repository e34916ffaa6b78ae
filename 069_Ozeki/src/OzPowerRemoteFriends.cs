/*
 * Data-contract power letting users and connections on remote computers befriend and talk to this
 * connection.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Remote friends")]
    [OzA_Icon("OzIcon_social_media/012-networking.svg")]
    [OzA_Description("Allow users and connections on remote computers to establish friendship and to communicate with this connection.")]
    [DataContract(Name = "OzPowerRemoteFriends", Namespace = "Ozeki")]
    public class OzPowerRemoteFriends : OzPower
    {
        /// <summary>
        /// Declares that this power depends on OzPowerAccount.
        /// </summary>
        public override System.Type[] GetDependencies()
        {
            return new System.Type[] { typeof(OzPowerAccount) };
        }
    }
}
