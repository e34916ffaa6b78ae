/*
 * Describes one desktop shortcut: its target URL or file, icon source, position and recycle-bin
 * state. It can be loaded from a four-line link file (url:, icon:, xpos:, ypos:), and
 * CreateShortcutFile writes the same format back. Restore clears the deleted flag and pushes the
 * change through the item manager that owns the shortcut.
 */
namespace Ozeki;

using System.Runtime.Serialization;
using System.Text.RegularExpressions;

[DataContract(Name = "OzDesktopShortcut", Namespace = "Ozeki")]
public class OzDesktopShortcut : OzManagedItem
{
	private const string START_URL_ = "url_";

	private const string START_URL = "url:";

	private const string START_ICONNAME = "icon:";

	private const string START_POS_X = "xpos:";

	private const string START_POS_Y = "ypos:";

	[DataMember]
	public string ReferredFile;

	[DataMember]
	public string ReferredURL;

	[DataMember]
	public string SRC;

	[DataMember]
	public int X;

	[DataMember]
	public int Y;

	[DataMember]
	public bool IsDeleted;

	[DataMember]
	public string OwnerAssembly;

	private string _shortcutFilename;

	[DataMember]
	[OzA_List("File name")]
	public string Name { get; set; }

	[DataMember]
	[OzA_List("Delete time", Type = typeof(OzGPC_Label))]
	public DateTime DeleteTime { get; set; }

	/// <summary>
	/// Returns the shortcut itself so the list column can build a restore button bound to this
	/// item.
	/// </summary>
	[OzA_List("Restore", Type = typeof(OzGPC_RecycledItemRestoreButton))]
	public OzDesktopShortcut RestoreBtn => this;

	public OzGPC_Image Icon => new OzGPC_Image(SRC);

	[DataMember]
	public string ShortcutFile
	{
		get
		{
			return _shortcutFilename;
		}
		set
		{
			_shortcutFilename = value;
			// Name is derived from the file name only while it is still empty, so a Name set
			// earlier wins.
			if (string.IsNullOrEmpty(Name))
			{
				Name = Path.GetFileNameWithoutExtension(value);
			}
		}
	}

	/// <summary>
	/// Writes a link file named after Name into the given folder. An empty folder argument, or an
	/// existing file with that name, leaves the disk untouched.
	/// </summary>
	public void CreateShortcutFile(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return;
		}
		string text = Name;
		// Appends .lnk only when missing, so a Name of notes.lnk does not become notes.lnk.lnk.
		if (!text.EndsWith(".lnk"))
		{
			text += ".lnk";
		}
		path = Path.Combine(path, text);
		if (File.Exists(path))
		{
			return;
		}
		using StreamWriter streamWriter = new StreamWriter(path, append: false);
		streamWriter.WriteLine("url:" + ReferredURL);
		streamWriter.WriteLine("icon:" + SRC);
		streamWriter.WriteLine("xpos:" + X);
		streamWriter.WriteLine("ypos:" + Y);
		streamWriter.Close();
	}

	/// <summary>
	/// Clearing IsDeleted takes the item out of the recycle bin; the change is saved only when the
	/// owning manager is an OzDesktopShortcutManager.
	/// </summary>
	public void Restore()
	{
        IsDeleted = false;
        if (base.M.GetItemManager() is OzDesktopShortcutManager ozDesktopShortcutManager)
		{
			ozDesktopShortcutManager.UpdateItem(this);
		}
	}

	public override string ToString()
	{
		return Name;
	}

	/// <summary>
	/// -1 marks a position that has not been set; it survives parsing when either coordinate fails
	/// to parse.
	/// </summary>
	public OzDesktopShortcut()
	{
		X = -1;
		Y = -1;
	}

	public OzDesktopShortcut(string shortcutFile)
		: this()
	{
		// Setting ShortcutFile first fills Name from the file name, and ParseLinkFile may then
		// replace it.
		ShortcutFile = shortcutFile;
		ParseLinkFile();
	}

	private void ParseLinkFile()
	{
		if (!File.Exists(ShortcutFile))
		{
			return;
		}
		string text = ZenbeNex.ReadToEnd(ShortcutFile);
		// Underscores in the file name become spaces, so My_App.lnk is shown as My App.
		Name = Path.GetFileNameWithoutExtension(ShortcutFile).Replace("_", " ");
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		List<string> list = new List<string>(CyneTraStrings.SplitToLines(CyneTraStrings.Trim(text)));
		// Anything other than exactly four non-blank lines leaves the URL, icon and position
		// untouched.
		if (list.Count != 4)
		{
			return;
		}
		ParseReferredURL(list[0]);
		ParsePosition(list[2], list[3]);
		// Keeps the text after icon:, for example icon: app.svg becomes app.svg.
		SRC = list[1].Substring(list[1].IndexOf(START_ICONNAME) + START_ICONNAME.Length).Trim();
	}

	private void ParseReferredURL(string filenameOrURL)
	{
		filenameOrURL = new Regex("^url:(.*)").Replace(filenameOrURL, "url_$1");
		if (filenameOrURL.StartsWith(START_URL_))
		{
			ReferredURL = filenameOrURL.Substring(START_URL_.Length);
			ReferredFile = "";
		}
		else if (!string.IsNullOrEmpty(filenameOrURL))
		{
			ReferredURL = "";
			ReferredFile = filenameOrURL;
		}
	}

	/// <summary>
	/// Takes the text after each prefix, for example xpos:120 gives 120. Both values must parse as
	/// integers or neither coordinate changes.
	/// </summary>
	private void ParsePosition(string posX, string posY)
	{
		string xText = posX.Substring(posX.IndexOf(START_POS_X) + START_POS_X.Length).Trim();
		string yText = posY.Substring(posY.IndexOf(START_POS_Y) + START_POS_Y.Length).Trim();
		if (int.TryParse(xText, out var x) && int.TryParse(yText, out var y))
		{
			X = x;
			Y = y;
		}
	}
}
