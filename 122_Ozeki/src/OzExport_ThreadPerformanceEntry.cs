/*
 * Turns a thread performance entry into a CSV row for the diagnostics export. The row holds its
 * name, how many times it ran, its total execution time and its average execution time, and the
 * column labels state the time unit as milliseconds.
 */
namespace Ozeki
{
	internal class OzExport_ThreadPerformanceEntry : OzManagedItem
	{
		#region Constructor & Destructor
		#endregion

		#region From
		/// <summary>
		/// ExecutionTimeAvg is an int while ExecutionTime is a long, so only the total keeps the
		/// wider range.
		/// </summary>
		public static OzExport_ThreadPerformanceEntry From(OzThreadPerformanceEntry entry) =>
			new OzExport_ThreadPerformanceEntry()
			{
				Name = entry.Name,
				ExecutionCount = entry.ExecCountInList,
				ExecutionTime = entry.ExecTimeInList,
				ExecutionTimeAvg = entry.ExecTimeAvg,
			};
		#endregion

		#region Public Properties
		public override string ID { get; set; }
		#endregion

		#region OzA
		[OzA_Export("Name", 0)]
		public string Name { get; set; }

		[OzA_Export("Execution count", 1)]
		public int ExecutionCount { get; set; }

		[OzA_Export("Execution time (ms)", 2)]
		public long ExecutionTime { get; set; }

		[OzA_Export("Execution time avg (ms)", 3)]
		public int ExecutionTimeAvg { get; set; }
		#endregion
	}
}
