/*
 * Holds one chat server address record: a domain with its HTTP and UDP addresses, serialized as a
 * data contract.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Server address")]
	[DataContract (Name="OzChatServerAddress", Namespace = "Ozeki")]
	public class OzChatServerAddress: OzManagedItem
  {
		[DataMember]
		public string Domain { get; set; }

		[DataMember]
    public string HttpAddress { get; set; }

	  [DataMember]
    public string UdpAddress { get; set; }
  }
}
