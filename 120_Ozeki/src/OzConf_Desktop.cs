/*
 * Holds the desktop appearance settings (background image, alignment, size and colors) that the
 * form attributes render into a settings page and that are saved through the data contract.
 * Assigning the background image path also recomputes a data-directory-relative copy of it. The
 * constructor applies defaults through the same setters. An update of this configuration is passed
 * on to listeners as OnDesktopConfigUpdated before the base handling runs.
 */
namespace Ozeki;

using System.Runtime.Serialization;

[OzA_Icon("OzConf_Desktop_icon.svg")]
[OzA_NiceTypeName("Desktop")]
[OzA_Description("Customize the background and the desktop appearance.")]
[OzA_FormHeader(DescriptionLabel = "The configuration of the desktop. Customize the background and the desktop appearance.")]
[DataContract(Name = "OzConf_Desktop", Namespace = "Ozeki")]
public class OzConf_Desktop : OzConf, IOzUpdateNotification
{
	public const string TypeIcon_Big = "OzConf_Desktop_icon.svg";

	/// <summary>
	/// Backing field for the path the user set, kept as given; the derived relative path is stored
	/// separately in BackgroundRelativePath.
	/// </summary>
	private string _backgroundAbsolutePath;

	[DataMember]
	[OzA_Form("BackgroundImage", Label = "Background image", LabelPosition = OzA.LabelPosition.Before_middle_right, Type = typeof(OzGPC_DesktopBackgroundUpload), GroupBox = "Customization", TabPage = "Desktop", Description = "Upload a custom background for your desktop.")]
	public string BackgroundAbsolutePath
	{
		get
		{
			return _backgroundAbsolutePath;
		}
		set
		{
			_backgroundAbsolutePath = value;
			// Every assignment, including the empty default from SetDefaultValues, refreshes
			// BackgroundRelativePath, so the two paths cannot drift apart through this setter.
			convertToRelativePath(_backgroundAbsolutePath);
		}
	}

	[DataMember]
	[OzA_Form("BackgroundAlign", Label = "Background align", CSSLabel = "text-align: left;", Type = typeof(OzGPC_ComboBox_Enum<OzDesktopBackgroundAlign>), GroupBox = "Customization", TabPage = "Desktop", CSSStyle = "width: 100%;")]
	public OzDesktopBackgroundAlign BackgroundAlign { get; set; }

	[DataMember]
	[OzA_Form("BackgroundSize", Label = "Background size", CSSLabel = "text-align: left;", Type = typeof(OzGPC_ComboBox_Enum<OzDesktopBackgroundSize>), GroupBox = "Customization", TabPage = "Desktop", CSSStyle = "width: 100%;")]
	public OzDesktopBackgroundSize BackgroundSize { get; set; }

	/// <summary>
	/// Not shown on the form; it is only filled by convertToRelativePath or by deserialization.
	/// </summary>
	[DataMember]
	public string BackgroundRelativePath { get; set; }

	[DataMember]
	[OzA_Form("FontColor", Label = "", Type = typeof(OzGPC_ColorPicker), GroupBox = "Icon", TabPage = "Colors", LabelPosition = OzA.LabelPosition.Before_middle_right, After = "<b>Font color</b>", CSSStyle = "max-width: 50px;", Description = "Set the font color of your desktop icons.")]
	public OzColor FontColor { get; set; }

	[DataMember]
	[OzA_Form("InvertIconColors", Label = "", LabelPosition = OzA.LabelPosition.Before_middle_right, GroupBox = "Icon", TabPage = "Colors", After = "<b>Invert icon colors</b>", Description = "Invert desktop icon colors.", Popup = "When checked, darker desktop icons become lighter in color.")]
	public bool InvertIconColors { get; set; }

	[DataMember]
	[OzA_Form("BackgroundColor", Label = "", Type = typeof(OzGPC_ColorPicker), LabelPosition = OzA.LabelPosition.Before_middle_right, GroupBox = "Background", TabPage = "Colors", After = "<b>Desktop background color</b>", CSSStyle = "max-width: 50px;", Description = "Set the background color of your desktop.")]
	public OzColor BackgroundColor { get; set; }

	[DataMember]
	[OzA_Form("TaskBarColor", Label = "", Type = typeof(OzGPC_ColorPicker), LabelPosition = OzA.LabelPosition.Before_middle_right, GroupBox = "Taskbar", TabPage = "Colors", After = "<b>Taskbar background color</b>", CSSStyle = "max-width: 50px;", Description = "Set the color of your taskbar.")]
	public OzColor TaskBarColor { get; set; }

	protected override string GetCaption()
	{
		return "Desktop";
	}

	public OzConf_Desktop()
	{
		base.Name = "Desktop config";
		// Defaults go through the property setters, so BackgroundRelativePath is also initialised
		// (to an empty string) here.
		SetDefaultValues();
	}

	/// <summary>
	/// Public so callers can restore the factory look; it overwrites every form-visible setting.
	/// </summary>
	public void SetDefaultValues()
	{
		BackgroundAbsolutePath = string.Empty;
		BackgroundAlign = OzDesktopBackgroundAlign.Center;
		BackgroundSize = OzDesktopBackgroundSize.Stretch;
		FontColor = OzColor.Black;
		InvertIconColors = false;
		BackgroundColor = OzColorTranslator.FromHtml("#f1f3f6");
		TaskBarColor = OzColor.Transparent;
	}

	/// <summary>
	/// A rooted path becomes relative to the data directory; anything else, including an empty
	/// string, is copied unchanged.
	/// </summary>
	private void convertToRelativePath(string path)
	{
		if (Path.IsPathRooted(path))
		{
			// The trailing separator makes the data directory count as a folder: if DataDir were
			// /srv/data, then /srv/data/img/bg.png gives img/bg.png, while without it the result
			// would be data/img/bg.png.
			Uri fromUri = new(ZenbeNex.DataDir + Path.DirectorySeparatorChar);
			Uri toUri = new(path);
			// MakeRelativeUri yields a forward-slash URI with escapes such as %20, so unescaping
			// restores spaces and other characters. A path outside the data directory comes out
			// with leading ../ segments.
			BackgroundRelativePath = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());
		}
		else
		{
			BackgroundRelativePath = path;
		}
	}

	public event EventHandler OnDesktopConfigUpdated;

	protected override bool HandleOnUpdated(OzUpdateEventType type)
	{
		// Only the Updated event type is forwarded, and the base handler runs in every case and
		// decides the return value.
		if (type == OzUpdateEventType.Updated)
		{
			OzEventArgsExtension.Raise(OnDesktopConfigUpdated, this, new EventArgs());
		}

		return base.HandleOnUpdated(type);
	}
}
