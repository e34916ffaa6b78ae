using System;
using System.Collections.Generic;

namespace Ozeki;

/// <summary>
/// Browser side code editor that can be used to edit source code in your project
///
/// Note: You need to connect both OnCodeUpdated and OnCodeSaved events on the server side to handle
/// both post backs requests for saving the code.
///
/// </summary>
[OzA_Model(typeof(OzGPC_CodeEditor_Model), "CodeEditor")]
public class OzGPC_CodeEditor : OzGPC_Input<string>
{
	/// <summary>
	/// Null when the base model is of another type, since the cast uses as.
	/// </summary>
	private OzGPC_CodeEditor_Model Model => base.Model as OzGPC_CodeEditor_Model;

	private readonly SolvaVexSyntax _syntax;


	public event EventHandler<CodeUpdatedArgs> OnCodeUpdated;

	public event EventHandler<CodeUpdatedArgs> OnCodeSaved;

	public event EventHandler OnCodeChange;


	public OzGPC_TextArea TextArea
	{
		get
		{
			return Model.Editor;
		}
		set
		{
			Model.Editor = value;
		}
	}

	/// <summary>
	/// Enabled state is kept only on the inner text area, not on this control.
	/// </summary>
	public override bool? Enabled
	{
		get
		{
			return TextArea.Enabled;
		}
		set
		{
			TextArea.Enabled = value;
		}
	}

	public override string Value
	{
		get
		{
			return base.Value;
		}
		set
		{
			// Both copies are needed: the base value feeds TryParse and the event args, and the
			// text area holds the text it shows.
			base.Value = value;
			TextArea.Value = value;
		}
	}

	public override string Name
	{
		get
		{
			return TextArea.Name;
		}
		set
		{
			// A name set while there is no text area is dropped.
			if (TextArea != null)
			{
				TextArea.Name = value;
			}
		}
	}

	protected override List<OzHtmlHead> HeadElements()
	{
		List<OzHtmlHead> list = base.HeadElements();
		list.Add(new OzHtmlHead_Script("CodeEditor/Source/CodeEditor.js"));
		list.Add(new OzHtmlHead_CSS("CodeEditor/Source/CodeEditor.css"));
		// Only the syntax scripts of the chosen language are added. A language that embeds others
		// pulls in every mode it needs; for example, PHP also loads html, xml, css and clike. A
		// syntax without a case adds none.
		switch (_syntax)
		{
			case SolvaVexSyntax.HTML:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/html_syntax.js"));
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/xml_syntax.js"));
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/css_syntax.js"));
				break;
			case SolvaVexSyntax.SQL:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/sql_syntax.js"));
				break;
			case SolvaVexSyntax.CPP:
			case SolvaVexSyntax.JAVA:
			case SolvaVexSyntax.CSHARP:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/clike_syntax.js"));
				break;
			case SolvaVexSyntax.PERL:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/perl_syntax.js"));
				break;
			case SolvaVexSyntax.RUBY:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/ruby_syntax.js"));
				break;
			case SolvaVexSyntax.PYTHON:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/python_syntax.js"));
				break;
			case SolvaVexSyntax.CSS:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/css_syntax.js"));
				break;
			case SolvaVexSyntax.XML:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/xml_syntax.js"));
				break;
			case SolvaVexSyntax.PHP:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/php_syntax.js"));
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/html_syntax.js"));
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/xml_syntax.js"));
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/css_syntax.js"));
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/clike_syntax.js"));
				break;
			case SolvaVexSyntax.VB:
				list.Add(new OzHtmlHead_Script("CodeEditor/Source/Syntax/vb_syntax.js"));
				break;
		}
		return list;
	}

	/// <summary>
	/// Construct a default code editor for C++
	/// </summary>
	public OzGPC_CodeEditor()
		: this(SolvaVexSyntax.CPP)
	{
	}

	/// <summary>
	/// Construct a default code editor for a syntax
	/// </summary>
	/// <param name="syntax">Syntax used on the editor</param>
	public OzGPC_CodeEditor(SolvaVexSyntax syntax)
		: this(syntax, lineNumbers: false)
	{
	}

	/// <summary>
	/// Construct a default code editor for a syntax with the option
	/// of enabling line numbering
	/// </summary>
	/// <param name="syntax">Syntax used on the editor</param>
	/// <param name="lineNumbers">Determines if line numbering is enabled</param>
	public OzGPC_CodeEditor(SolvaVexSyntax syntax, bool lineNumbers)
		: this(syntax, string.Empty, lineNumbers, lineWrapping: true)
	{
	}

	/// <summary>
	/// Same as the full constructor, with real-time input notifications off.
	/// A read-only editor shows its text without letting it be changed; with scrolling, text
	/// taller than the editor scrolls inside it.
	/// </summary>
	public OzGPC_CodeEditor(SolvaVexSyntax codeSyntax, string value, bool lineNumbers = false, bool lineWrapping = true, bool isReadOnly = false, bool enableScrolling = false)
		: this(codeSyntax, value, lineNumbers, lineWrapping, onInputEvent: false)
	{
		TextArea.IsReadOnly = isReadOnly;
		if (enableScrolling)
		{
			CSS.Box.Overflow = BoxOverflow.Auto;
			CSSUpdate();
		}
	}


	/// <summary>
	/// Construct a default code editor for a syntax with the option
	/// of enabling line numbering
	/// </summary>
	/// <param name="codeSyntax">Syntax used on the editor</param>
	/// <param name="lineNumbers">Determines if line numbering is enabled</param>
	/// <param name="lineWrapping">Determines if line wrapping is enabled</param>
	/// <param name="onInputEvent">Determines if real-time editing notifications are enabled</param>
	public OzGPC_CodeEditor(SolvaVexSyntax codeSyntax, string value, bool lineNumbers, bool lineWrapping, bool onInputEvent)
	{
		// The text area must exist before Value is assigned, because the Value setter writes into
		// it.
		TextArea = new OzGPC_TextArea();
		TextArea.CSS.Box.Display = BoxDisplay.Table_Cell;
		TextArea.CSSUpdate();
		_syntax = codeSyntax;
		Value = value;
		// The lower-cased nice type name of the syntax is passed to the browser script as the
		// mode.
		string text = OzA_NiceTypeName.Get(codeSyntax).ToLower();
		base.CSS.Border.Border = "1px solid #ccc";
		base.CSS.Border.Radius = "4px";
		base.CSS.Basic.BoxSizing = BasicUIBoxSizing.BorderBox;
		base.CSS.Background.Background = "white";
		CSSUpdate();

		// The booleans interpolate as "True" or "False", so the script receives them as text.
		OnLoad = $"initSolvaVexEditor('{ID}', '{TextArea.ID}', '{text}', '{lineNumbers}', '{lineWrapping}', '{onInputEvent}');";
	}

	/// <summary>
	/// Call all methods that are subscribing to the OnCodeUpdated method
	/// </summary>
	private void CallOnCodeUpdated()
	{
		// Exceptions raised while calling subscribers are passed to the callback and logged.
		OnCodeUpdated.Raise(this, new CodeUpdatedArgs(Value), delegate (Exception exp)
		{ OzLogger.Log(LogSourceGPC, LogLevel.Error, "Could not perform event OnCodeUpdated in OzGPC_CodeEditor. " + exp.Message); });
	}

	/// <summary>
	/// Call all methods that are subscribing to the OnCodeSaved method
	/// </summary>
	private void CallOnCodeSaved()
	{
		OnCodeSaved.Raise(this, new CodeUpdatedArgs(Value), delegate (Exception exp)
		{ OzLogger.Log(LogSourceGPC, LogLevel.Error, "Could not perform event OnCodeSaved in OzGPC_CodeEditor." + exp.Message); });
	}

	/// <summary>
	/// Call all methods that are subscribing to the OnCodeChange method
	/// </summary>
	private void CallOnCodeChange()
	{
		OnCodeChange.Raise(this, delegate (Exception exp)
		{ OzLogger.Log(LogSourceGPC, LogLevel.Error, "Could not perform event OnCodeChange in OzGPC_CodeEditor. " + exp.Message); });
	}

	/// <summary>
	/// When code editor receives a request
	/// </summary>
	/// <param name="request">The request</param>
	public override void OnClientActionReceived(OzHttpRequestParams request)
	{
		// Requests without a client action name are ignored.
		if (!request.RequestParamList.ContainsKey("ca"))
		{
			return;
		}

		switch (request.RequestParamList["ca"])
		{
			// The posted text is stored before the event fires, so subscribers see it both in the
			// args and in Value. Without a Text parameter, no event fires.
			case "OnCodeDownload":
				if (request.RequestParamList.ContainsKey("Text"))
				{
					Value = request.RequestParamList["Text"];
					CallOnCodeUpdated();
				}
				break;
			case "OnCodeSave":
				if (request.RequestParamList.ContainsKey("Text"))
				{
					Value = request.RequestParamList["Text"];
					CallOnCodeSaved();
				}
				break;
			// A change notice carries no text, and Value is left as it was.
			case "OnCodeChangeText":
				CallOnCodeChange();
				break;
		}
	}

	public override string ToHtmlString(string value)
	{
		return OzHttpUtility.UrlEncode(value);
	}

	/// <summary>
	/// The posted field is ignored; the value is the one already stored by a client action.
	/// </summary>
	public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
	{
		to = Value;
		return true;
	}

	public override void Dispose()
	{
		// The check outside the lock skips locking once disposed. The second check under the lock
		// stops a concurrent second dispose.
		if (IsDisposed)
		{
			return;
		}

		lock (SYNC)
		{
			if (IsDisposed)
			{
				return;
			}

			if (Model != null)
			{
				// The text area is disposed here and cleared so it is not disposed again.
				if (Model.Editor != null)
				{
					Model.Editor.Dispose();
					Model.Editor = null;
				}
			}

			base.Dispose();
		}
	}
}
