/*
 * Builds an Accounting-Request packet. It takes the packet secret from the client and appends
 * authentication type, status, delay, framed client IP and session id attributes after the common
 * ones.
 */
namespace Ozeki
{
	public class OzRadiusAccountingRequest : OzRadiusRequest
	{
		public OzRadiusAccountingRequest (
			string nasIpAddress,
			RadiusServiceType serviceType,
			string userName,
			RadiusAuthenticationType authenticationType,
			RadiusStatusType statusType,
			uint delayTime,
			string clientIp,
			string sessionId,
			OzRadiusClient client)
			: base (RadiusPacketType.AccountingRequest, nasIpAddress, serviceType, userName)
		{
			Packet.Secret = client.Secret;
			Packet.Attributes.Add (new OzRadiusAuthenticationTypeAttribute (authenticationType));
			Packet.Attributes.Add (new OzRadiusStatusTypeAttribute (statusType));
			Packet.Attributes.Add (new OzRadiusIntegerAttribute (RadiusAttributeType.AcctDelayTime, delayTime));
			// clientIp must be a parseable IP address string, because it is parsed only when the
			// attribute is serialized.
			Packet.Attributes.Add (new OzRadiusIpAddressAttribute (RadiusAttributeType.FramedIpAddress, clientIp));
			Packet.Attributes.Add (new OzRadiusStringAttribute (RadiusAttributeType.AcctSessionId, sessionId));
		}
	}
}
