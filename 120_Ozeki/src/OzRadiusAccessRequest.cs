/*
 * Builds an Access-Request packet. It adds to the common request attributes a password attribute
 * derived from the client secret and the packet's request authenticator.
 */
namespace Ozeki
{
	public class OzRadiusAccessRequest : OzRadiusRequest
	{
		public OzRadiusAccessRequest (
			string nasIpAddress,
			RadiusServiceType serviceType,
			string userName,
			string password,
			OzRadiusClient client)
			: base (RadiusPacketType.AccessRequest, nasIpAddress, serviceType, userName)
		{
			Packet.Attributes.Add (new OzRadiusPasswordAttribute (client.Secret, Packet.RequestAuthenticator, password));
		}
	}
}
