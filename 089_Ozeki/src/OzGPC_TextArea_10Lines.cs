/*
 * A text area offered as a selectable string input under a display name, differing from the base
 * only in its default of 10 rows.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// This is a textarea with 10 lines
	/// </summary>

	[OzA_NiceTypeName("Text area (10 lines)")]
	[OzA_SelectableInput(typeof(string))]
	public class OzGPC_TextArea_10Lines : OzGPC_TextArea
	{
		public OzGPC_TextArea_10Lines()
			: this (String.Empty)
		{}

		public OzGPC_TextArea_10Lines(string name, string value = "", string placeholder = "", int rows = 10, int cols = 35, int width = 340, bool spellcheck = true)
			: base (name, value, placeholder, rows, cols, width, spellcheck)
		{}

	}
}
