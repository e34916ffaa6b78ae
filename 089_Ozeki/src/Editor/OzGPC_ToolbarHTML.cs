/*
 * Builds an HTML editor toolbar of seven formatting buttons and binds their clicks to one editor.
 * The constructor creates each button, keeps it in a property and adds it to the base toolbar: the
 * three text styles first, then the four alignments. Setting EditorId afterwards gives every
 * button an OnClick script that calls setHTMLFormat with that id and a pair of opening and closing
 * tags. The setter relies on the buttons the constructor has already created.
 */
namespace Ozeki.Editor;



public class OzGPC_ToolbarHTML : OzGPC_ToolbarBase
{
	/// <summary>
	/// Backing fields for the button properties; only the constructor assigns them, through the
	/// private setters.
	/// </summary>
	private OzGPC_ButtonBold _bold;

	private OzGPC_ButtonItalic _italic;

	private OzGPC_ButtonUnderline _underline;

	private OzGPC_ButtonJustifyLeft _justifyleft;

	private OzGPC_ButtonJustifyCenter _justifycenter;

	private OzGPC_ButtonJustifyRight _justifyright;

	private OzGPC_ButtonJustifyFull _justifyfull;

	public OzGPC_ButtonBold Bold
	{
		get
		{
			return _bold;
		}
		private set
		{
			_bold = value;
		}
	}

	public OzGPC_ButtonItalic Italic
	{
		get
		{
			return _italic;
		}
		private set
		{
			_italic = value;
		}
	}

	public OzGPC_ButtonUnderline Underline
	{
		get
		{
			return _underline;
		}
		private set
		{
			_underline = value;
		}
	}

	public OzGPC_ButtonJustifyLeft JustifyLeft
	{
		get
		{
			return _justifyleft;
		}
		private set
		{
			_justifyleft = value;
		}
	}

	public OzGPC_ButtonJustifyCenter JustifyCenter
	{
		get
		{
			return _justifycenter;
		}
		private set
		{
			_justifycenter = value;
		}
	}

	public OzGPC_ButtonJustifyRight JustifyRight
	{
		get
		{
			return _justifyright;
		}
		private set
		{
			_justifyright = value;
		}
	}

	public OzGPC_ButtonJustifyFull JustifyFull
	{
		get
		{
			return _justifyfull;
		}
		private set
		{
			_justifyfull = value;
		}
	}

	/// <summary>
	/// The property is write-only, so the id is kept only inside the generated scripts. For an id
	/// of ed1, Bold gets setHTMLFormat('ed1', '&lt;b&gt;', '&lt;/b&gt;');.
	/// </summary>
	public string EditorId
	{
        set
        {
            // Buttons use separate scripts to allow multiple instances of the toolbar
            // to be used with different editors (multiple editors)
            Bold.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<b>', '</b>');");
            Italic.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<i>', '</i>');");
            Underline.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<u>', '</u>');");

            // Inner quotes are written as &quot; because the tag text itself sits inside
            // single-quoted script arguments.
            JustifyLeft.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<p align=&quot;left&quot;>', '</p>');");
            JustifyCenter.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<p align=&quot;center&quot;>', '</p>');");
            JustifyRight.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<p align=&quot;right&quot;>', '</p>');");
            JustifyFull.JS.Script.InitScript(OzScriptType.OnClick, $"setHTMLFormat('{value}', '<p align=&quot;justify&quot;>', '</p>');");
        }
    }

    public OzGPC_ToolbarHTML()
	{
		// Spacing between toolbar items, given as a length string.
		ItemDistance = "3px";
		// Each button is stored in its property before Add, so the toolbar child and the instance
		// that EditorId later scripts are the same object.
		Bold = new OzGPC_ButtonBold();
		base.Add<OzGPC_ButtonBold>(Bold);
		Italic = new OzGPC_ButtonItalic();
		base.Add<OzGPC_ButtonItalic>(Italic);
		Underline = new OzGPC_ButtonUnderline();
		base.Add<OzGPC_ButtonUnderline>(Underline);
        JustifyLeft = new OzGPC_ButtonJustifyLeft();
        base.Add<OzGPC_ButtonJustifyLeft>(JustifyLeft);
        JustifyCenter = new OzGPC_ButtonJustifyCenter();
        base.Add<OzGPC_ButtonJustifyCenter>(JustifyCenter);
        JustifyRight = new OzGPC_ButtonJustifyRight();
        base.Add<OzGPC_ButtonJustifyRight>(JustifyRight);
        JustifyFull = new OzGPC_ButtonJustifyFull();
        base.Add<OzGPC_ButtonJustifyFull>(JustifyFull);
    }
}
