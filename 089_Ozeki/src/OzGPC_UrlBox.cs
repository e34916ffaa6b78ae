using System;

namespace Ozeki
{
	/// <summary>
	/// This is a simple textbox that supports URL input
	/// </summary>
	public class OzGPC_UrlBox : OzGPC_TextBox
	{
			
		/// <summary>
		/// Only a default placeholder is added here. No URL format check is done in this class.
		/// </summary>
		public OzGPC_UrlBox()
			: this (String.Empty, "", "http://www.domain.com")
		{}

		/// <summary>
		/// Create an URL textbox
		/// </summary>
		/// <param name="name">The name of the textbox</param>
		/// <param name="value">The initial content of the textbox</param>
		/// <param name="placeholder">The text that is shown when there is no input</param>
		public OzGPC_UrlBox(string name, string value = "", string placeholder = "http://www.domain.com")
			: base (name, value, placeholder)
		{}
	}
}
