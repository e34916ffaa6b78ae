/*
 * Named managed item carrying an integer count, which is shown as a list label column.
 */
using System;

namespace Ozeki
{
	public class OzStatPduType : OzManagedItemWithVisibleName
	{
		/// <summary>
		/// The item's name doubles as its ID.
		/// </summary>
		protected override string GetID()
		{
			return this.Name;
		}
		[OzA_List("Count", Type = typeof(OzGPC_Label))]
		public int Count
		{
			get;
			set;
		}
		public OzStatPduType() { }
	}

}
