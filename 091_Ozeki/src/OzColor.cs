using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An ARGB colour, optionally one of the known named colours; the default value is Empty.
    /// ToString gives "Color [Red]" or "Color [A=255, R=1, G=2, B=3]", and OzColorTranslator turns it
    /// into CSS text.
    /// </summary>
    [DataContract(Name = "OzColor", Namespace = "Ozeki")]
    public struct OzColor : IEquatable<OzColor>
    {
        [DataMember]
        private int _argb;

        // Not a DataMember: a colour that is no known one holds 0, which the enum has no name for;
        // the known colour is stored through its number below.
        private OzKnownColor _known;

        [DataMember(Name = "_known")]
        private int KnownNumber { get { return (int)_known; } set { _known = (OzKnownColor)value; } }

        [DataMember]
        private bool _hasValue;

        private OzColor(int argb, OzKnownColor known)
        {
            _argb = argb;
            _known = known;
            _hasValue = true;
        }

        /// <summary>
        /// Components in alpha, red, green, blue order, each 0-255.
        /// </summary>
        public OzColor(int a, int r, int g, int b) : this(System.Drawing.Color.FromArgb(a, r, g, b).ToArgb(), 0)
        {
        }

        /// <summary>
        /// Hex text as FromArgbHexa reads it, e.g. "52D726" or "#52D726".
        /// </summary>
        public OzColor(string hexa)
        {
            this = FromArgbHexa(hexa);
        }

        internal System.Drawing.Color ToDrawingColor()
        {
            if (_known != 0) return System.Drawing.Color.FromKnownColor((System.Drawing.KnownColor)_known);
            return _hasValue ? System.Drawing.Color.FromArgb(_argb) : System.Drawing.Color.Empty;
        }

        internal static OzColor FromDrawingColor(System.Drawing.Color c)
        {
            if (c.IsKnownColor) return new OzColor(c.ToArgb(), (OzKnownColor)c.ToKnownColor());
            if (c.IsEmpty) return Empty;
            return new OzColor(c.ToArgb(), 0);
        }

        public static readonly OzColor Empty = new OzColor();

        public static OzColor FromArgb(int argb) { return new OzColor(argb, 0); }
        public static OzColor FromArgb(int r, int g, int b) { return new OzColor(255, r, g, b); }
        public static OzColor FromArgb(int a, int r, int g, int b) { return new OzColor(a, r, g, b); }
        public static OzColor FromArgb(int alpha, OzColor baseColor) { return new OzColor(alpha, baseColor.R, baseColor.G, baseColor.B); }

        public static OzColor FromKnownColor(OzKnownColor color)
        {
            return FromDrawingColor(System.Drawing.Color.FromKnownColor((System.Drawing.KnownColor)color));
        }

        /// <summary>
        /// A known colour name such as "Red"; an unknown name gives transparent black.
        /// </summary>
        public static OzColor FromName(string name)
        {
            return FromDrawingColor(System.Drawing.Color.FromName(name));
        }

        /// <summary>
        /// Hex text with or without '#': RGB, RRGGBB, or AARRGGBB.
        /// </summary>
        public static OzColor FromArgbHexa(string hex)
        {
            string h = (hex ?? string.Empty).Trim().TrimStart('#');
            if (h.Length == 3)
            {
                h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
            }
            if (h.Length == 6)
            {
                h = "FF" + h;
            }
            if (h.Length != 8 || !uint.TryParse(h, System.Globalization.NumberStyles.HexNumber, null, out uint v))
            {
                return Empty;
            }
            return FromArgb(unchecked((int)v));
        }

        public byte A { get { return ToDrawingColor().A; } }
        public byte R { get { return ToDrawingColor().R; } }
        public byte G { get { return ToDrawingColor().G; } }
        public byte B { get { return ToDrawingColor().B; } }

        public bool IsEmpty { get { return !_hasValue && _known == 0; } }
        public bool IsKnownColor { get { return _known != 0; } }
        public bool IsNamedColor { get { return _known != 0; } }
        public bool IsSystemColor { get { return ToDrawingColor().IsSystemColor; } }

        /// <summary>
        /// The known name, or the ARGB value in hex ("ff010203") for other colours.
        /// </summary>
        public string Name { get { return ToDrawingColor().Name; } }

        public int ToArgb() { return ToDrawingColor().ToArgb(); }

        /// <summary>
        /// "#RRGGBB" for a style rule, also for named colours; alpha is left out.
        /// </summary>
        public string ToHexString() { return "#" + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }

        /// <summary>
        /// The colour whose alpha, red, green and blue are each the average of the given colours'.
        /// </summary>
        public static OzColor FormArgbAvg(params OzColor[] colors)
        {
            if (colors == null || colors.Length == 0) return Empty;
            int a = 0, r = 0, g = 0, b = 0;
            foreach (OzColor c in colors)
            {
                a += c.A; r += c.R; g += c.G; b += c.B;
            }
            int n = colors.Length;
            return FromArgb(a / n, r / n, g / n, b / n);
        }

        public OzKnownColor ToKnownColor() { return _known; }

        public float GetBrightness() { return ToDrawingColor().GetBrightness(); }
        public float GetHue() { return ToDrawingColor().GetHue(); }
        public float GetSaturation() { return ToDrawingColor().GetSaturation(); }

        public static bool operator ==(OzColor left, OzColor right) { return left.Equals(right); }
        public static bool operator !=(OzColor left, OzColor right) { return !left.Equals(right); }

        public bool Equals(OzColor other)
        {
            return _hasValue == other._hasValue && _known == other._known && (_known != 0 || _argb == other._argb);
        }

        public override bool Equals(object obj) { return obj is OzColor c && Equals(c); }

        public override int GetHashCode() { return HashCode.Combine(_hasValue, _known, _argb); }

        public override string ToString() { return ToDrawingColor().ToString(); }

        public static OzColor Transparent { get { return FromKnownColor(OzKnownColor.Transparent); } }
        public static OzColor Black { get { return FromKnownColor(OzKnownColor.Black); } }
        public static OzColor White { get { return FromKnownColor(OzKnownColor.White); } }
        public static OzColor Red { get { return FromKnownColor(OzKnownColor.Red); } }
        public static OzColor Green { get { return FromKnownColor(OzKnownColor.Green); } }
        public static OzColor Blue { get { return FromKnownColor(OzKnownColor.Blue); } }
        public static OzColor Yellow { get { return FromKnownColor(OzKnownColor.Yellow); } }
        public static OzColor Orange { get { return FromKnownColor(OzKnownColor.Orange); } }
        public static OzColor Gray { get { return FromKnownColor(OzKnownColor.Gray); } }
        public static OzColor LightGray { get { return FromKnownColor(OzKnownColor.LightGray); } }
        public static OzColor DarkGray { get { return FromKnownColor(OzKnownColor.DarkGray); } }
        public static OzColor Azure { get { return FromKnownColor(OzKnownColor.Azure); } }
        public static OzColor Silver { get { return FromKnownColor(OzKnownColor.Silver); } }
        public static OzColor OrangeRed { get { return FromKnownColor(OzKnownColor.OrangeRed); } }
        public static OzColor LightBlue { get { return FromKnownColor(OzKnownColor.LightBlue); } }
        public static OzColor LightCyan { get { return FromKnownColor(OzKnownColor.LightCyan); } }
        public static OzColor Firebrick { get { return FromKnownColor(OzKnownColor.Firebrick); } }
        public static OzColor MediumSeaGreen { get { return FromKnownColor(OzKnownColor.MediumSeaGreen); } }
    }
}
