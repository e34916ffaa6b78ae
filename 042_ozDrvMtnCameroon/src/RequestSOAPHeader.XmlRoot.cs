namespace ozDrvMtnCameroon
{
	/// <summary>
	/// The header element goes out in the operator's namespace, like its fields.
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.huawei.com.cn/schema/common/v2_1", IsNullable = false)]
	public partial class RequestSOAPHeader
	{
	}
}
