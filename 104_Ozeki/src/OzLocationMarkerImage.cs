using System;
using System.IO;
using System.Security;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The picture a location marker shows on the map: its icon file with the marker's name written
    /// under it (no name, no caption), as a data URI the map script takes for the marker's image.
    /// </summary>
    public class OzLocationMarkerImage
    {
        private static readonly OzLocationMarkerImage _instance = new OzLocationMarkerImage();

        public static OzLocationMarkerImage Instance => _instance;

        private OzLocationMarkerImage()
        {
        }

        /// <summary>
        /// An icon file that cannot be read gives an empty string.
        /// </summary>
        public string GetIconBase64(string iconPath, string name)
        {
            byte[] icon;
            try
            {
                icon = File.ReadAllBytes(iconPath);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(name))
                return "data:image/png;base64," + Convert.ToBase64String(icon);

            // The icon is drawn 32x32 and the caption below it in a 16 px high band.
            string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"120\" height=\"48\">"
                + "<image x=\"44\" y=\"0\" width=\"32\" height=\"32\" href=\"data:image/png;base64," + Convert.ToBase64String(icon) + "\"/>"
                + "<text x=\"60\" y=\"44\" font-family=\"Arial\" font-size=\"12\" text-anchor=\"middle\">" + SecurityElement.Escape(name) + "</text>"
                + "</svg>";
            return "data:image/svg+xml;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(svg));
        }
    }
}
