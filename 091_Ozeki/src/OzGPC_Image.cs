/*
 * Image component that renders as an img tag through OzGPC_Image_Model. The source may be a path
 * the browser can reach, or an OzImage embedded as a PNG data URI. Alt, UseMap and Draggable keep
 * the raw value locally and store the finished attribute text on the model. Hover, press and SVG
 * inversion work by attaching script handlers or onload calls keyed by the component ID. Static
 * helpers build icon-plus-label rows and convert between images and base64.
 */
using System.Drawing;
using System.Reflection;

namespace Ozeki;

[OzA_Model(typeof(OzGPC_Image_Model), "Image")]
public class OzGPC_Image : OzGPC
{
	private OzGPC_Image_Model Model => base.Model as OzGPC_Image_Model;

	public OzGPC_Image() : this("", "")
	{
	}

	public OzGPC_Image(OzImage image, string alt = "") : this("", "")
	{
		Src = ConvertImgToBase64String(image);
		Alt = alt;
		Class = "";
	}

	public static string ConvertImgToBase64String(OzImage image)
	{
		byte[] bytedata;
		using (MemoryStream memoryStream = new MemoryStream())
		{
			image.Save(memoryStream, OzImageFormat.Png);
			bytedata = memoryStream.ToArray();
		}

		var base64string = Convert.ToBase64String(bytedata, Base64FormattingOptions.None);
		// The result carries the data:image/png;base64, prefix, so it can go straight into src;
		// ConvertFromBase64 needs only the bare base64 part without this prefix.
		return "data:image/png;base64," + base64string;
	}

	public static OzGPC_List CreateIconWithName(string icon, string label)
	{
		// Lays out a horizontal row with 3px spacing and centre-aligned items: a 16x16 icon first,
		// then the label.
		OzGPC_List list = new OzGPC_List()
		{
			Orientation = OzListItemType.Horizontal,
			ItemDistance = "3px",
			CSS =
			{
				Box =
				{
					AlignItems = BoxAlignItems.Center
				}
			}
		};
		list.CSSUpdate();
		OzGPC_Image image = new OzGPC_Image(icon);
		image.AddClass("Icon16x16");
		list.Add(image);
		list.Add(new OzGPC_Label(label));
		return list;
	}

	public static OzGPC CreateIconWithName(Type typeWithNameAndIcon)
	{
		var attr = OzReflection.GetCustomAttribute<OzA_Icon>(typeWithNameAndIcon);
		var icon = string.Empty;
		// Without an OzA_Icon attribute the icon path is empty.
		if (attr != null) icon = attr.Name;
		var label = OzA_NiceTypeName.GetName(typeWithNameAndIcon);
		OzGPC_List list = CreateIconWithName(icon, label);
		return list;
	}

	public OzGPC_Image(string path) : this(path, "")
	{
	}

	/// <summary>
	/// Displays an image.
	/// </summary>
	/// <param name="path">Image path of src attribute. Browser must have access to it!</param>
	/// <param name="alt">Text decription if the image cannot be displayed in the browser.</param>
	public OzGPC_Image(string path = "", string alt = "")
	{
		Src = path;
		Alt = alt;
	}

	public OzGPC_Image(string path, string alt, string cssStyle) : this(path, alt)
	{
		// The style text is parsed into CSS before CSSUpdate is called.
		CSS.BuildCSSFromString(cssStyle);
		CSSUpdate();
	}

	public OzGPC_Image(OzImg image, string alt = "") : this(image.Path, alt)
	{
	}

	public virtual string Src
	{
		get
		{
			if (Model == null)
			{
				return null;
			}

			return Model.ImagePath;
		}
		set
		{
			if (Model == null)
			{
				return;
			}

			Model.ImagePath = value;
		}
	}

	/// <summary>
	/// Inverting the colors of the svg file.
	/// </summary>
	/// <param name="style">Specify the final svg file type.</param>
	public void InvertSVGColor(OzSVGInvertStyle style)
	{
		if (!Src.EndsWith(".svg")) return;
		// Adds the ChangeSVGs call for this ID to OnLoad only once, however often this runs;
		// non-svg sources are ignored.
		if (OnLoad == null || (OnLoad != null && !OnLoad.Contains("ChangeSVGs('" + ID + "');")))
			OnLoad += " ChangeSVGs('" + ID + "');";
		switch (style)
		{
			case OzSVGInvertStyle.BlackToWhite:
				AddClass("InlineWhiteSVG");
				CustomData = "data-inline='true'";

				break;
			// WhiteToBlack only removes the class; the data-inline custom data set by BlackToWhite
			// stays.
			case OzSVGInvertStyle.WhiteToBlack:
				RemoveClass("InlineWhiteSVG");
				break;
			
		}
	}

	string hoverPath;

	public string HoverPath
	{
		get { return hoverPath; }
		set
		{
			// The leave handler restores the Src current at this moment, so set Src before
			// HoverPath. Both paths are URL-encoded.
			if (hoverPath == value) return;
			hoverPath = value;
			JS.Script.InitScript(OzScriptType.OnMouseEnter);
			JS.Script.InitScript(OzScriptType.OnMouseLeave);
			JS.Script.OnMouseEnter.Function = new OzJSFunction("OnImageHover(this, '" + OzHttpUtility.UrlEncode(value) + "');");
			JS.Script.OnMouseLeave.Function = new OzJSFunction("OnImageHoverOut(this, '" + OzHttpUtility.UrlEncode(Src) + "');");
		}
	}

	private string _alt;

	public string Alt
	{
		get { return _alt; }
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				// The model gets the finished attribute, so Alt "logo" becomes alt="logo"; an
				// empty or null value removes it.
				Model.Alt = "alt=\"" + value + "\"";
			}
			else
			{
				Model.Alt = null;
			}

			_alt = value;
		}
	}

	private string _useMap;

	public string UseMap
	{
		get { return _useMap; }
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				// The value is a map name: "m1" becomes usemap="#m1".
				Model.UseMap = "usemap=\"#" + value + "\"";
			}
			else
			{
				Model.UseMap = null;
			}

			_useMap = value;
		}
	}

	private string _draggable;

	public string Draggable
	{
		get { return _draggable; }
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				Model.Draggable = "draggable=\"" + value + "\"";
			}
			else
			{
				Model.Draggable = null;
			}

			_draggable = value;
		}
	}

	bool? isSensitive;

	/// <summary>
	/// Click and change images
	/// </summary>
	public bool? IsSensitive
	{
		get { return isSensitive; }
		set
		{
			isSensitive = value;
			// Only true attaches the press handlers; false and null both remove them.
			if (value == true)
			{
				JS.Script.InitScript(OzScriptType.OnMouseDown);
				JS.Script.InitScript(OzScriptType.OnMouseUp);
			}
			else
			{
				JS.Script.RemoveScript(OzScriptType.OnMouseDown);
				JS.Script.RemoveScript(OzScriptType.OnMouseUp);
			}
		}
	}

	public static OzImage ConvertFromBase64(string base64string)
	{
		OzImage image;
		// Needs plain base64, not a data URI, and OzImageWrapper.Instance must be set beforehand.
		using (var ms = new MemoryStream(Convert.FromBase64String(base64string)))
		{
			image = OzImageWrapper.Instance.CreateImageFromStream(ms);
		}

		return image;
	}

	public void UploadBrowserImageToServer(OzAjaxUpdateArgs e)
	{
		// Sends a client call to GetImage with this component's ID into the current response.
		e.Response.ExecuteInCurrentResponse("GetImage(" + ID + ");");
	}
	
	/// <inheritdoc />
	public override void OnClientActionReceived(OzHttpRequestParams request)
	{
		base.OnClientActionReceived(request);
	}
}
