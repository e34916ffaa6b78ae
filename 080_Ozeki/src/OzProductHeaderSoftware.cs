/*
 * Serializes as OzProductHeaderSoftware in the Ozeki data contract namespace and adds no members.
 */
namespace Ozeki {
	[System.Runtime.Serialization.DataContractAttribute(Name = "OzProductHeaderSoftware", Namespace = "Ozeki")]
	public class OzProductHeaderSoftware : OzProductHeader {
	}
}
