/*
 * Turns an item manager that exposes display data into a three-column CSV row for the diagnostics
 * export: display name, item type and item count.
 */
using System;

namespace Ozeki
{
	internal class OzExport_ItemManager : OzManagedItem
	{
		#region Constructor & Destructor
		#endregion

		#region From
		/// <summary>
		/// Reads Count once, so the row records the count at export time.
		/// </summary>
		public static OzExport_ItemManager From(IOzItemManagerDisplay display) =>
			new OzExport_ItemManager()
			{
				TypeName = display.DisplayName,
				Type = display.ItemType,
				Count = display.Count,
			};
		#endregion

		#region Public Properties
		public override string ID { get; set; }
		#endregion

		#region OzA
		[OzA_Export("Type name", 0)]
		public string TypeName { get; set; }

		[OzA_Export("Type", 1)]
		public Type Type { get; set; }

		[OzA_Export("Count", 2)]
		public int Count { get; set; }
		#endregion
	}
}
