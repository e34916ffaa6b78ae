/*
 * A text area offered as a selectable string input under a display name, differing from the base
 * only in its default of 3 rows.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// This is a textarea with 3 lines
	/// </summary>

	[OzA_NiceTypeName("Text area (3 lines)")]
	[OzA_SelectableInput(typeof(string))]
	public class OzGPC_TextArea_3Lines : OzGPC_TextArea
	{
		public OzGPC_TextArea_3Lines()
			: this (String.Empty)
		{}

		public OzGPC_TextArea_3Lines(string name, string value = "", string placeholder = "", int rows = 3, int cols = 35, int width = 340, bool spellcheck = true)
			: base (name, value, placeholder, rows, cols, width, spellcheck)
		{}

	}
}
