using System;

namespace Ozeki
{
	/// <summary>
	/// An EventArgs class for index change events.
	/// </summary>
	public class IndexChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The new index.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Index holds the new position only; the previous index is not carried.
		/// </summary>
		public IndexChangedEventArgs(int index)
		{
			Index = index;
		}
	}
}
