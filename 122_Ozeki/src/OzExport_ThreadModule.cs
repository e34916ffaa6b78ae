/*
 * Turns a thread module into one CSV row for the diagnostics export. The row holds its name,
 * creation time, processed and waiting message counts, scheduled count and last executed function,
 * and the OzA_Export indexes order the six columns.
 */
using System;

namespace Ozeki
{
	internal class OzExport_ThreadModule : OzManagedItem
	{
		#region Constructor & Destructor
		#endregion

		#region From
		/// <summary>
		/// Takes a snapshot of the module's counters when called; later changes to the module do
		/// not update the row.
		/// </summary>
		public static OzExport_ThreadModule From(OzThreadModule module) =>
			new OzExport_ThreadModule()
			{
				ThreadName = module.Name,
				Created = module.CreateDate,
				Processed = module.processedMessageCount,
				Waiting = module.messageCount,
				Scheduled = module.scheduledCount,
				LastFunction = module.LastExecuted,
			};
		#endregion

		#region Public Properties
		public override string ID { get; set; }
		#endregion

		#region OzA
		[OzA_Export("Thread name", 0)]
		public string ThreadName { get; set; }

		[OzA_Export("Created", 1)]
		public DateTime Created { get; set; }

		[OzA_Export("Processed", 2)]
		public ulong Processed { get; set; }

		[OzA_Export("Waiting", 3)]
		public int Waiting { get; set; }

		[OzA_Export("Scheduled", 4)]
		public int Scheduled { get; set; }

		[OzA_Export("Last function", 5)]
		public string LastFunction { get; set; }
		#endregion
	}
}
