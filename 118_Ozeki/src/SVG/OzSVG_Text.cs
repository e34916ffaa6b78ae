/*
 * Wraps one XDText as an SVG component. Its createText script builds the text element in the
 * browser on load and again on Show. Move and resize events from the browser write the reported
 * position, translate offset and font size back into the wrapped XDText.
 */
using System;
using System.Linq;
using System.Web;

namespace Ozeki.SVG
{
	/// <summary>
	/// SVG Text inside an SVG tag.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Model), "SVGElements.html")]
	public class OzSVG_Text : OzSVG
	{
		public XDText Text { get; private set; }

		public OzSVG_Text(XDText text)
		{
			Text = text;
			OnLoad = GetJS();

			Move += OzSVG_Text_Changed;
			Resize += OzSVG_Text_Changed;
		}

		public override void Show()
		{
			ExecuteInAllBrowsers(GetJS());
		}

		protected override string GetJS()
		{
			return "createText('"
				+ ID + "', '"
				+ EscapeJS(Text.Text) + "', "
				+ CyneTraStrings.FromDoubleInvariant(Text.Position.X) + ", "
				+ CyneTraStrings.FromDoubleInvariant(Text.Position.Y) + ", '"
				+ OzColorTranslator.ToHtml(Text.Color) + "', "
				+ Text.Size.ToString()
				+ ");";
		}

		/// <summary>
		/// Makes the text fit inside a single-quoted JavaScript string. Backslashes are doubled
		/// first so the escapes added afterwards are not doubled again; quotes and line breaks are
		/// then escaped. "&lt;" becomes \x3C so a "&lt;/script&gt;" in the text does not end an
		/// enclosing script block. Null gives an empty string.
		/// </summary>
		private static string EscapeJS(string value)
		{
			if (value == null)
				return string.Empty;

			return value.Replace("\\", "\\\\")
				.Replace("'", "\\'")
				.Replace("\r", "\\r")
				.Replace("\n", "\\n")
				.Replace("<", "\\x3C");
		}

		private void OzSVG_Text_Changed(object sender, OzSVGTransformationEventArgs e)
		{
			string xS = string.Empty;
			string yS = string.Empty;

			// The position is overwritten only when both x and y are reported; one alone is
			// ignored.
			if (e.Attributes.TryGetValue("x", out xS) &&
				e.Attributes.TryGetValue("y", out yS))
			{
				Text.Position.X = CyneTraStrings.ToDoubleInvariant(xS);
				Text.Position.Y = CyneTraStrings.ToDoubleInvariant(yS);
			}

			string transform = string.Empty;

			// A translate or matrix transform is split into its name and numbers, e.g.
			// "translate(10,20)" gives "translate", "10" and "20"; the last two numbers are the
			// offset (also of "matrix(1 0 0 1 10 20)"), added after any x/y update.
			if(e.Attributes.TryGetValue("transform", out transform))
			{
				var splits = transform.Split(new[] { ',', ' ', '\t', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
				if (splits.Length >= 3 && (splits[0] == "translate" || splits[0] == "matrix"))
				{
					Text.Position.X += CyneTraStrings.ToDoubleInvariant(splits[splits.Length -2]);
					Text.Position.Y += CyneTraStrings.ToDoubleInvariant(splits[splits.Length -1]);
				}
			}

			string style = string.Empty;

			if(e.Attributes.TryGetValue("style", out style))
			{
				// Takes the first style declaration containing "font-size", e.g. "font-size:14px"
				// gives 14. Int32.Parse throws on a value such as "14.5".
				var fontSize = style.Split(';').ToList().Find(x => x.Contains("font-size"));
				if (fontSize != null)
				{
					var fs = fontSize.Replace("font-size:", "").Replace("px", "");
					Text.Size = Int32.Parse(fs);
				}
			}
		}
	}
}
