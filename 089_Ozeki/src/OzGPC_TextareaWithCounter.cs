/*
 * Shows a text area with a label below it that the script TextareaWithCounter.js updates from the
 * box's contents. The script call runs once on page load and again on each key-up in the box. Name
 * and Value pass through to the inner text area, and setting Value cuts the text to the box's
 * MaxLength when one is set.
 */
using System;
using Ozeki;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
	/// <summary>
	/// This is a textarea with label that show the number of characters that can be typed into the textbox
	/// </summary>
	[OzA_Model(typeof(OzGPC_TextareaWithCounter_Model), "TextareaWithCounter")]
	public class OzGPC_TextareaWithCounter : OzGPC_Input<string> 
	{
		public OzGPC_TextareaWithCounter_Model		Model		{ get { return base.Model as OzGPC_TextareaWithCounter_Model; } }
		

		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> l = base.HeadElements();
			l.Add(new OzHtmlHead_Script("TextareaWithCounter.js"));
			
			return l;
		}

		public OzGPC_TextArea MessageBox 
		{
			get { return Model.MessageBox; } 
			set { Model.MessageBox = value; } 
		}
		
		public OzGPC_Label MessageLabel 
		{
			get { return Model.MessageLabel; } 
			set { Model.MessageLabel = value; } 
		}


		public OzGPC_TextareaWithCounter()
			: this (0)
		{}

		public OzGPC_TextareaWithCounter(int maxLength)
			: this (maxLength, "")
		{}
		
		public OzGPC_TextareaWithCounter(int maxLength, string initStr = "")
		{
			MessageBox							= new OzGPC_TextArea("MessageText", "", "", 10, 50);
			MessageBox.Placeholder				= "Enter the text into this box";
			MessageBox.Value					= initStr;
			MessageBox.CSS.Box.Width			= "100%"; MessageBox.CSSUpdate();

			// A maxLength of zero or less sets no limit.
			if (maxLength > 0) MessageBox.MaxLength = maxLength;

			MessageLabel						= new OzGPC_Label();
			MessageLabel.CSS.Box.Display		= BoxDisplay.Block;		MessageLabel.CSSUpdate();

			// Both element IDs are passed so the script can find the box and write into the label.
			// The same string serves as the load script and the key-up handler.
			string		jsFunct					=	"checkTextAreaWithCounter('" +
														MessageLabel.ID + "', '" + MessageBox.ID + "');";

			OnLoad								= jsFunct;	// first go the run once

			MessageBox.JS.Script.InitScript(OzScriptType.OnKeyUp);
			MessageBox.JS.Script.OnKeyUp.Function = new OzJSFunction(jsFunct);
		}


		
		/// <summary>
		/// The name belongs to the inner text area, the element that is posted; it reads as empty
		/// once the box is gone.
		/// </summary>
		public override string Name { get { return Model.MessageBox == null ? string.Empty : Model.MessageBox.Name; } set { if (Model.MessageBox != null) Model.MessageBox.Name = value; } }

		public override string Value
		{
			get { return base.Value; }
			set
			{
				// With MaxLength 5, "abcdefg" is stored as "abcde". The trimmed text is then
				// copied into the box so both hold the same string.
				if (MessageBox.MaxLength > 0 && value.Length > MessageBox.MaxLength)
					base.Value = value.Substring(0, (int)MessageBox.MaxLength);
				else
					base.Value = value;
					
				MessageBox.Value = base.Value;
			}
		}

		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC) {
				if (IsDisposed) return;

				if (MessageBox != null)
				{
					MessageBox.Dispose();
					MessageBox = null;
				}
				if (MessageLabel != null)
				{
					MessageLabel.Dispose();
					MessageLabel = null;
				}

				base.Dispose();
			}
		}

	}
	


	public class OzGPC_TextareaWithCounter_Model : OzGPC_Input_Model
	{
		public OzGPC_Label		MessageLabel { get; set; }
		public OzGPC_TextArea	MessageBox { get; set; }
		
		
		public override bool IndexChildren(Func<OzGPC, bool> function)
		{
			// Stops at the label if the callback returns true there; otherwise walks the box.
			if (IndexChildren(MessageLabel, function))
                return true;

			return IndexChildren(MessageBox, function);
		}
		
		
		public override string GetHTML(OzHttpRequestParams req = null)
		{
			StringBuilder	sb				= new StringBuilder();

			// Renders a div with this control's ID and attributes, holding the text area followed
			// by the label.
			sb.Append("<div id='").Append(ID).Append("'");
			
			Append(sb, Class);
			Append(sb, Enabled);
			Append(sb, Visibility);
			Append(sb, CSS);
			Append(sb, JS);

			sb.Append(">");

			Append(sb, MessageBox, req);
			Append(sb, MessageLabel, req);
			
			sb.Append("</div>");

			return sb.ToString();
		}
	}
}
