/*
 * A text area that cannot be edited: it passes every setting to the base, then marks itself
 * read-only, with six rows by default.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// This is a textarea
	/// </summary>
	public class OzGPC_TextAreaReadyonly : OzGPC_TextArea
	{
		public OzGPC_TextAreaReadyonly()
			: this (String.Empty)
		{}

		public OzGPC_TextAreaReadyonly(string name, string value = "", string placeholder = "", int rows = 6, int cols = 35, int width = 340, bool spellcheck = true)
			: base (name, value, placeholder, rows, cols, width, spellcheck)
		{
			IsReadOnly			= true;
		}
	}
}
