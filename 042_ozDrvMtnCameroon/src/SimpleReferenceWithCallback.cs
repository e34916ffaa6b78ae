using System;

namespace ozDrvMtnCameroon
{
	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.csapi.org/schema/parlayx/sms/send/v2_2/local")]
	[System.SerializableAttribute()]
	public partial class SimpleReferenceSendSms : SimpleReference
	{
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.csapi.org/schema/parlayx/sms/notification_manager/v2_3/local")]
	[System.SerializableAttribute()]
	public partial class SimpleReferenceNotification : SimpleReference
	{
	}

}
