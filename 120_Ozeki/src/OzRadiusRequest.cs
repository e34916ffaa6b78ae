/*
 * Base for outgoing RADIUS requests. It creates a packet of the given type and adds NAS IP
 * address, service type and user name attributes, in that order. Subclasses add their own
 * attributes through Packet.
 */
namespace Ozeki
{
	public class OzRadiusRequest
	{
		private readonly OzRadiusPacket _packet;

		public OzRadiusRequest (
			RadiusPacketType packetType,
			string nasIpAddress,
			RadiusServiceType serviceType,
			string userName)
		{
			_packet = new OzRadiusPacket (packetType);
			_packet.Attributes.Add (new OzRadiusIpAddressAttribute (RadiusAttributeType.NasIpAddress, nasIpAddress));
			_packet.Attributes.Add (new OzRadiusServiceTypeAttribute (serviceType));
			_packet.Attributes.Add (new OzRadiusStringAttribute (RadiusAttributeType.UserName, userName));
		}

		public OzRadiusPacket Packet
		{
			get { return _packet; }
		}
	}
}
