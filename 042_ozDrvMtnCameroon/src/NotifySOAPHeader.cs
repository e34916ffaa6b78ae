/*
 * SOAP header type with seven string properties for identities, service id, timestamp, link id and
 * trace id, serialized in the same common namespace as RequestSOAPHeader.
 */
using System;
using System.Web.Services.Protocols;

namespace ozDrvMtnCameroon
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.huawei.com.cn/schema/common/v2_1")]
	[System.SerializableAttribute()]
	public partial class NotifySOAPHeader : System.Web.Services.Protocols.SoapHeader
	{

		public string spRevId { get; set; }

		public string spRevpassword { get; set; }

		public string spId { get; set; }

		public string serviceId { get; set; }

		public string timeStamp { get; set; }

		public string linkid { get; set; }

		public string traceUniqueID { get; set; }
	}
}
