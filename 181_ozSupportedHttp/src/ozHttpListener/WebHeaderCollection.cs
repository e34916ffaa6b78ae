using System;

namespace ozHttpListener
{
	/// <summary>
	/// Header collection of the portable listener; it is the framework's own collection.
	/// </summary>
	[Serializable]
	public class WebHeaderCollection : System.Net.WebHeaderCollection
	{
		public WebHeaderCollection()
		{
		}

		protected WebHeaderCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
