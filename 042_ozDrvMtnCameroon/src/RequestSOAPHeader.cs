/*
 * SOAP header sent with each request Main builds; spPassword carries the MD5 hex of spId, secret
 * and timeStamp, and the optional fields are null when unset so they are left out.
 */
using System;
using System.Web.Services.Protocols;

namespace ozDrvMtnCameroon
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.huawei.com.cn/schema/common/v2_1")]
	[System.SerializableAttribute()]
	public partial class RequestSOAPHeader : System.Web.Services.Protocols.SoapHeader
	{

		public string spId;

        public string spPassword;

        public string serviceId;

		public string timeStamp;

		public string bundleID;

		public string OA;

		public string FA;

		public string linkid;

		public string presentid;

		public string oauth_token;

        
	}
}
