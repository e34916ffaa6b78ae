/*
 * Empty message content type whose attributes give it a data-contract name, display names and
 * icons.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	[DataContract( Name = "OzDeviceMessage", Namespace = "Ozeki" )]
	[OzA_NiceTypeName( "Device Message", ShortName = "Device control" )]
	[OzA_Icon( "USBIcon.svg", Mini16x16 = "OzSMSMessageMini.svg" )]

	public class OzDeviceMessage : OzContent
	{
		public OzDeviceMessage() : base()
		{

		}
	}
}
