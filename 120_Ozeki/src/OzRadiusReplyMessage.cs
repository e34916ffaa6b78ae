/*
 * Reply-Message attribute whose text its base encodes as UTF-8.
 */
namespace Ozeki
{
	public class OzRadiusReplyMessage : OzRadiusTextAttribute
	{
		public OzRadiusReplyMessage (string value) : base (RadiusAttributeType.ReplyMessage, value)
		{
		}
	}
}
