using System.Collections.Generic;
using System.Runtime.Serialization;

using Ozeki.Common;

namespace Ozeki
{
	/// <summary>
	/// OzTaskManager saves, and manages OzTask instances in an ordered way.
	/// </summary>
	/// <typeparam name="T">Specialized type to be used.</typeparam>
	[OzA_NiceTypeName("Managed Task")]
	[DataContract(Name = "OzTaskList_Manager", Namespace = "Ozeki")]
	public class OzTaskManager<T> : OzItemManagerOrdered<T> where T : OzTask, new()
	{
		/// <summary>
		/// The serialized form of each of the tasks.
		/// It is used during property serialization.
		/// </summary>
		[DataMember]
		public List<byte[]> SerializedItems
		{
			// Exposes the base class's serialized item list to DataContract, so the tasks are
			// written and read as byte arrays. The setter replaces the whole list reference rather
			// than copying items.
			get { return SerializedItemList; }
			set { SerializedItemList = value; }
		}
	}
}
