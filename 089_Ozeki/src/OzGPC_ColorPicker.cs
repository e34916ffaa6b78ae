/*
 * A color input holding an OzColor. ToHtmlString writes the color as "#RRGGBB", and TryParse reads
 * form text back through OzColorTranslator.FromHtml. A client "OnChange" action carries R, G and B
 * parameters that become the new Value and raise the input-change event. FromToString rebuilds a
 * color from a "Color [...]" text form.
 */
using System;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ColorPicker_Model), "ColorPicker")]
    public class OzGPC_ColorPicker : OzGPC_Input<OzColor>
    {
        public override string ToHtmlString(OzColor value)
        {
            return ColorToString(value);
        }

        public OzGPC_ColorPicker() : this(string.Empty) { }

        public OzGPC_ColorPicker(string name)
        {
            Name = name;
            Required = false;
            JS.Script.InitScript(OzScriptType.OnChange);
            JS.Script.OnChange.Function = new OzJSFunction("ChangeColorPicker(this);");
            Value = OzColor.White;
        }

        public OzGPC_ColorPicker(string name, OzColor color)
        {
            Name = name;
            Required = false;
            JS.Script.InitScript(OzScriptType.OnChange);
            JS.Script.OnChange.Function = new OzJSFunction("ChangeColorPicker(this);");
            Value = color;
        }

        private static string ColorToString(OzColor c)
        {
            // BitConverter joins the bytes with dashes: R 255, G 128, B 0 gives "FF-80-00" and
            // then "#FF8000". Alpha is not written.
            string hex = BitConverter.ToString([c.R, c.G, c.B]);
            return "#" + hex.Replace("-", string.Empty);
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            OzColor color = OzColorTranslator.FromHtml(from);
            to = color;
            return true;
        }

        /// <summary>
        /// Four comma parts are read as A, R, G, B from the digits after each '='. For example,
        /// "Color [A=255, R=10, G=20, B=30]" gives those four numbers, with the trailing ']'
        /// removed from the last part first. Otherwise the wrapper is stripped: one part is taken
        /// as a color name, as in "Color [Red]", three parts as R, G, B bytes, and any other count
        /// gives Transparent.
        /// </summary>
        public static OzColor FromToString(string tostring)
        {
            string[] arr = tostring.Split(',');
            int alpha, red, green;

            if (arr.Length == 4)
            {
                alpha = Convert.ToInt32(arr[0].Substring(arr[0].IndexOf('=') + 1));
                red = Convert.ToInt32(arr[1].Substring(arr[1].IndexOf('=') + 1));
                green = Convert.ToInt32(arr[2].Substring(arr[2].IndexOf('=') + 1));
                int blue = Convert.ToInt32(arr[3].Replace("]", string.Empty).Substring(arr[3].IndexOf('=') + 1));
                return OzColor.FromArgb(alpha, red, green, blue);
            }

            var convertInFrom = tostring.Replace("Color [", string.Empty).Replace("]", string.Empty).Split(',');
            switch (convertInFrom.Length)
            {
                case 1:
                    return OzColor.FromName(convertInFrom[0]);
                case 3:
                    return OzColor.FromArgb(byte.Parse(convertInFrom[0]), byte.Parse(convertInFrom[1]), byte.Parse(convertInFrom[2]));
                default:
                    return OzColor.Transparent;
            }
        }

        /// <summary>
        /// Only a "ca" parameter equal to "OnChange" is handled; other client actions are ignored.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.ContainsKey("ca"))
            {
                if (request.RequestParamList["ca"] == "OnChange")
                {
                    int r = Convert.ToInt32(request.RequestParamList["R"]);
                    int g = Convert.ToInt32(request.RequestParamList["G"]);
                    int b = Convert.ToInt32(request.RequestParamList["B"]);

                    Value = OzColor.FromArgb(r, g, b);
                    var arg = new OzAjaxUpdateArgs(request);
                    CallOnInputValueChange(arg);
                }
            }
        }
    }
}
