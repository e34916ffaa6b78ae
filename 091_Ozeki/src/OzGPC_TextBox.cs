/*
 * Provides a text input control. Placeholder, maxlength and spellcheck are stored in the model as
 * complete attribute strings, and the properties here parse them back. The constructor wires the
 * client blur event to CallOnTextBlur. OnKeyUp, OnBlur and OnInput actions that carry "Text"
 * overwrite Value and raise the change event. When TextType is Integer, non-empty input that is
 * not a whole number is rejected.
 */
using System;

namespace Ozeki
{
	[OzA_NiceTypeName("Text box")]
    [OzA_SelectableInput(typeof(string))]
    [OzA_Model(typeof(OzGPC_TextBox_Model),"TextBox")]
	public class OzGPC_TextBox : OzGPC_Input<string>
	{
        
        /// <summary> <inheritdoc /> </summary>
        public new OzGPC_TextBox_Model Model => base.Model as OzGPC_TextBox_Model;
        
		/// <summary>
		/// Empty strings flow through the three-argument constructor, so Placeholder is stored as
		/// null.
		/// </summary>
		public OzGPC_TextBox() : this(string.Empty, string.Empty, string.Empty) { }

		public OzGPC_TextBox(string name, string value) 
            : this(name, value, "") {}

		public OzGPC_TextBox(string name, string value = "", string placeholder = "")
		{
			Name = name;
			Value = value;
			Placeholder = placeholder;
			Class = "TextBox";
			// The OnBlur script slot is initialised before its Function is assigned.
			JS.Script.InitScript(OzScriptType.OnBlur);
			JS.Script.OnBlur.Function = new OzJSFunction("CallOnTextBlur(this);");
		}

		public OzGPC_TextBox(int maxLength) : this(String.Empty, String.Empty, String.Empty)
		{
			MaxLength = maxLength;
		}

		/// <summary>
		/// A box for the given kind of text; an Integer box accepts only a whole number (or nothing).
		/// </summary>
		public OzGPC_TextBox(TextBoxType type) : this(String.Empty, String.Empty, String.Empty)
		{
			TextType = type;
		}

		public TextBoxType TextType { get; set; }

		/// <summary>
		/// Input is trimmed before the check: "12 " passes, "12.5" fails with to set to null, and
		/// empty input goes straight to the base parse.
		/// </summary>
		public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
		{
			if (TextType == TextBoxType.Integer && !String.IsNullOrEmpty(from) && !long.TryParse(from.Trim(), out _))
			{
				to = null;
				return false;
			}
			return base.TryParse(request, sender, from, out to);
		}

        #region Events
        /// <summary>
        /// Ignores requests without "ca", any other action name, or a missing "Text" key.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
		{
			if(request.RequestParamList.ContainsKey("ca"))
			{
				if (request.RequestParamList["ca"] == "OnKeyUp" || request.RequestParamList["ca"] == "OnBlur" ||
				    request.RequestParamList["ca"] == "OnInput")
				{
					if (request.RequestParamList.ContainsKey("Text"))
					{
						string val = request.RequestParamList["Text"];
						Value = val;
						OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);
						CallOnInputValueChange(args);
					}
				}
			}
		}
        #endregion

        #region Methods

		


        /// <summary>
        /// Sets the input focus to the OzGPC_TextBox.
        /// </summary>
        /// <param name="e">The response object sent to the browser.</param>
        public void SetFocus(OzHttpResp e)
		{
			e.ExecuteInCurrentResponse("document.getElementById('" + ID + "').focus();");
		}

		/// <summary>
		/// Clears the contents of the textbox and refreshes the control's display.
		/// </summary>
		public void Clear()
		{
			Value = String.Empty;
			Refresh();
		}

		/// <summary>
		/// Null becomes an empty string; any other value goes in via ToString, so 42 becomes "42".
		/// </summary>
		public override void SetValue(object value)
		{
			if (value == null)
			{
				base.SetValue(String.Empty);
				return;
			}
			base.SetValue(value.ToString());
		}

        #endregion

        #region Properties

        /// <summary>
        /// Reads true only for the exact stored string; setting false or null writes
        /// spellcheck="false".
        /// </summary>
        public bool? SpellCheck
		{
			get => Model.SpellCheck == "spellcheck=\"true\"";
			set
			{
				if (value == true)
					Model.SpellCheck = "spellcheck=\"true\"";
				else
					Model.SpellCheck = "spellcheck=\"false\"";
			}
		}

		/// <summary>
		/// Setting 200 stores maxlength="200", and the getter strips that wrapper to parse 200
		/// back. Zero, negative values and null clear the attribute.
		/// </summary>
		public int? MaxLength
		{
			get
			{
				if (String.IsNullOrEmpty(Model.MaxLength))
				    return null;
				return Int32.Parse(Model.MaxLength.Replace("maxlength=\"", "").Replace("\"", ""));
			}
			set
			{
				if (value > 0)
					Model.MaxLength = "maxlength=\"" + value + "\"";
				else
					Model.MaxLength = null;
			}
		}

		/// <summary>
		/// Setting an empty string stores null, and reading it back gives null.
		/// </summary>
		public string Placeholder
		{
			get
			{
				if (String.IsNullOrEmpty(Model.Placeholder))
				    return null;
				return Model.Placeholder.Replace("placeholder=\"", "").Replace("\"", "");
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
					Model.Placeholder = ("placeholder=\"" + value + "\"");
				else
					Model.Placeholder = null;
			}
		}
        
        #endregion
        
        #region Overrides
        public override string ToString()
		{
			return Value;
		}
        #endregion
	}
}
