/*
 * Carries the sender name read from the name element of the ECB XML.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[DataContract]
	public class OzECB_Sender
	{
		[DataMember, XmlElement("name")]
		public string Name { get; set; }

		public override string ToString()
		{
			return this.Name;
		}
	}
}
