using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// Converts between OzColor and CSS/HTML colour text.
    /// </summary>
    public static class OzColorTranslator
    {
        /// <summary>
        /// Opaque and named colours give "#RRGGBB" or the colour name, as HTML writes them; a
        /// translucent unnamed colour gives "rgba(r, g, b, a)" so its alpha is kept. Empty gives "".
        /// </summary>
        public static string ToHtml(OzColor color)
        {
            if (color.IsEmpty) return string.Empty;
            if (color.A < 255 && !color.IsNamedColor)
            {
                return "rgba(" + color.R + ", " + color.G + ", " + color.B + ", " + (color.A / 255.0).ToString("0.###", CultureInfo.InvariantCulture) + ")";
            }
            return System.Drawing.ColorTranslator.ToHtml(color.ToDrawingColor());
        }

        /// <summary>
        /// Reads "#RGB", "#RRGGBB", "#AARRGGBB", colour names, and rgb()/rgba() text. Empty or
        /// unreadable text gives OzColor.Empty instead of throwing, so a missing style rule reads as
        /// no colour.
        /// </summary>
        public static OzColor FromHtml(string html)
        {
            if (string.IsNullOrWhiteSpace(html)) return OzColor.Empty;
            string s = html.Trim();
            if (s.StartsWith("#") && s.Length == 9) return OzColor.FromArgbHexa(s);
            if (s.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                int open = s.IndexOf('(');
                int close = s.IndexOf(')');
                if (open < 0 || close < open) return OzColor.Empty;
                string[] parts = s.Substring(open + 1, close - open - 1).Split(',');
                if (parts.Length < 3) return OzColor.Empty;
                try
                {
                    int r = int.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
                    int g = int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture);
                    int b = int.Parse(parts[2].Trim(), CultureInfo.InvariantCulture);
                    int a = 255;
                    if (parts.Length > 3)
                    {
                        double av = double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture);
                        a = av <= 1 ? (int)Math.Round(av * 255) : (int)av;
                    }
                    return OzColor.FromArgb(Math.Clamp(a, 0, 255), Math.Clamp(r, 0, 255), Math.Clamp(g, 0, 255), Math.Clamp(b, 0, 255));
                }
                catch (FormatException)
                {
                    return OzColor.Empty;
                }
            }
            try
            {
                return OzColor.FromDrawingColor(System.Drawing.ColorTranslator.FromHtml(s));
            }
            catch (Exception)
            {
                return OzColor.Empty;
            }
        }
    }
}
