/*
 * Abstract endpoint, interface name and correlator that Main sends when subscribing to incoming
 * messages and when asking for send receipts; each subclass only adds its own XML namespace.
 */
namespace ozDrvMtnCameroon
{
	public abstract partial class SimpleReference
	{

		private string endpointField;

		private string interfaceNameField;

		private string correlatorField;

		[System.Xml.Serialization.XmlElementAttribute(DataType = "anyURI")]
		public string endpoint
		{
			get
			{
				return this.endpointField;
			}
			set
			{
				this.endpointField = value;
			}
		}

		public string interfaceName
		{
			get
			{
				return this.interfaceNameField;
			}
			set
			{
				this.interfaceNameField = value;
			}
		}

		public string correlator
		{
			get
			{
				return this.correlatorField;
			}
			set
			{
				this.correlatorField = value;
			}
		}
	}


}
