/*
 * Turns a connected entity into one CSV row for the diagnostics export. The row holds its
 * connection state, its name at the domain and its short type name, and the OzA_Export indexes set
 * the column order.
 */
using System;

namespace Ozeki
{
	internal class OzExport_Destination : OzManagedItem
	{
		#region Constructor & Destructor
		#endregion

		#region From
		/// <summary>
		/// Copies the values as they are at the time of the call, and leaves ID unset.
		/// </summary>
		public static OzExport_Destination From(OzC c) =>
			new OzExport_Destination()
			{
				ConnectionState = c.ConnectionState,
				Name = c.NameAtDomain,
				Type = c.EntityDescription.NiceTypeNameShort,
			};
		#endregion

		#region Public Properties
		public override string ID { get; set; }
		#endregion

		#region OzA
		[OzA_Export("Connection state", 0)]
		public OzConnectionState ConnectionState { get; set; }

		[OzA_Export("Name", 1)]
		public string Name { get; set; }

		[OzA_Export("Type", 2)]
		public string Type { get; set; }
		#endregion
	}
}
