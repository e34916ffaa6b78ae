/*
 * Wraps a RADIUS packet parsed from received bytes. Outside subclasses, instances come only from
 * Parse.
 */
namespace Ozeki
{
	public class OzRadiusResponse
	{
		protected OzRadiusResponse ()
		{
		}

		public OzRadiusPacket Packet { get; private set; }

		internal static OzRadiusResponse Parse (byte[] source)
		{
			return new OzRadiusResponse () { Packet = OzRadiusPacket.Parse (source) };
		}
	}
}
