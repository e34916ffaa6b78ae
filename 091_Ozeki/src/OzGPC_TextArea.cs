using System.Linq;

namespace Ozeki
{
	[OzA_NiceTypeName("Text area")]
    [OzA_SelectableInput(typeof(string))]
	[OzA_Model(typeof(OzGPC_TextArea_Model),"TextArea")]
	public class OzGPC_TextArea : OzGPC_TextBox
	{
		public new OzGPC_TextArea_Model Model => base.Model as OzGPC_TextArea_Model;

		public int Rows
		{
			get => Model.Rows;
			set => Model.Rows = value;
		}

		public int Cols
		{
			get => Model.Cols;
			set => Model.Cols = value;
		}

		/// <summary>
		/// Defaults: 6 rows, 35 columns, 340px wide, spellcheck on.
		/// </summary>
		public OzGPC_TextArea()
		{
			Name = "";
			Value = "";
			Placeholder = "";
			Rows = 6;
			Cols = 35;
			CSS.Box.Width = "340px";
			CSSUpdate();
			SpellCheck = true;
			Class = "TextArea";
		}

		public OzGPC_TextArea(string name, string value, string placeholder, int rows, int cols) 
            : this(name, value, placeholder, rows, cols, 340, true) { }

		public OzGPC_TextArea(string name, string value = "", string placeholder = "", int rows = 6, int cols = 35, int width = 340, bool spellcheck = true) 
			: this()
		{
			Name = name;
			Value = value;
			Placeholder = placeholder;
			Rows = rows;
			Cols = cols;
			// Width is always in pixels; 340 becomes "340px".
			CSS.Box.Width = width + "px";
			CSSUpdate();
			SpellCheck = spellcheck;
		}

		#region Append/Prepend text / lines

		/// <summary>
		/// Appends a value to the text inside the OzGPC_TextArea
		/// </summary>
		/// <param name="value"></param>
		public void Append(string value)
		{
			// Value may be null when set that way; string concatenation then treats it as empty.
			Value += value;
		}

		/// <summary>
		/// Appends a value with a start of a newline to the text inside the OzGPC_TextArea
		/// </summary>
		/// <param name="value"></param>
		public void AppendLine(string value)
		{
			// Environment.NewLine is "\r\n" on Windows and "\n" elsewhere, so text posted back
			// from the browser may not split the same way.
			string appendable = value + System.Environment.NewLine;
			Value += appendable;
		}

		/// <summary>
		/// Prepends a value with a newline at the end
		/// </summary>
		/// <param name="value"></param>
		public void PrePendLine(string value)
		{
			string prependable = value + System.Environment.NewLine;
			Value = prependable + Value;
		}

		/// <summary>
		/// Gets an array of lines, where each item equals one line inside the OzGPC_TextArea
		/// </summary>
		/// <returns></returns>
		public string[] GetLines()
		{
			// Text ending in a newline yields a trailing empty entry, e.g. "a\r\nb\r\n" gives
			// three items.
			return Value.Split([System.Environment.NewLine], System.StringSplitOptions.None);
		}

		/// <summary>
		/// Removes a specified number of lines from the top of the OzGPC_TextArea
		/// </summary>
		/// <param name="count"></param>
		public void RemoveLines(int count)
		{
			string[] lines = GetLines();
			// A count larger than the line count yields empty text; a negative count keeps every
			// line, since Skip and Take treat it as zero.
			Value = string.Join(System.Environment.NewLine, lines.Skip(count).Take(lines.Length - count).ToArray());
		}

		/// <summary>
		/// Removes the first line from the OzGPC_TextArea
		/// </summary>
		public void RemoveFirstLine()
		{
			int firstNewlineIndex = Value.IndexOf(System.Environment.NewLine);

			// Single-line text has no separator and is left unchanged rather than cleared.
			if (firstNewlineIndex >= 0)
			{
				Value = Value.Substring(firstNewlineIndex + System.Environment.NewLine.Length);
			}
			// else, nothing to remove
		}

        #endregion
    }
}
