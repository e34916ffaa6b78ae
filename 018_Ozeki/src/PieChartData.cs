/*
 * One pie chart slice: a label, a value and a color, where setting the color also derives a darker
 * highlight. MakeColor supplies a fixed palette by index, and equality looks only at label and
 * value.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "PieChartData", Namespace = "Ozeki")]
    public class PieChartData
    {
        /// <summary>
        /// Backing field for Color, kept separate so the setter can recompute Highlight on every
        /// assignment.
        /// </summary>
        private OzColor color;

        [DataMember(Name = "Label")]
        public string Label { get; set; }

        [DataMember(Name = "Value")]
        public double Value { get; set; }

        [DataMember(Name = "Color")]
        public OzColor Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
                // A factor of -0.5 halves each channel: a color with red 200, green 100 and blue
                // 50 gets a highlight of 100, 50 and 25. Assigning Highlight directly afterwards
                // replaces this derived value.
                this.Highlight = ChangeColorBrightness(value, -0.5f);
            }
        }

        [DataMember(Name = "Highlight")]
        public OzColor Highlight { get; set; }

        /// <summary>
        /// Initializes a new instance of the "PieChartData" class.
        /// </summary>
        public PieChartData()
        {
            this.Label = string.Empty;
            this.Color = OzColor.Transparent;
            // Runs after the Color assignment above, so the highlight derived from Transparent is
            // overwritten with Transparent itself.
            this.Highlight = OzColor.Transparent;
            this.Value = 0;
        }

        public override string ToString()
        {
            return this.Label + " " + this.Value.ToString();
        }

        /// <summary>
        /// Color and Highlight are not compared, so two slices with the same label and value are
        /// equal whatever their colors. Any object that is not a PieChartData, including null,
        /// gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PieChartData)
            {
                PieChartData data = obj as PieChartData;

                // Value is compared with ==, so only an exact match counts.
                if (data.Label == this.Label && data.Value == this.Value)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A negative factor scales each channel toward 0 by (1 + factor). A zero or positive
        /// factor moves it toward 255 by that fraction of the remaining gap, e.g. red 100 with
        /// factor 0.5 becomes (255 - 100) * 0.5 + 100 = 177.5, cut to 177 by the int cast. Alpha is
        /// kept as it was.
        /// </summary>
        private static OzColor ChangeColorBrightness(OzColor color, float correctionFactor)
        {
            float red = color.R;
            float green = color.G;
            float blue = color.B;

            if (correctionFactor < 0)
            {
                correctionFactor = 1 + correctionFactor;
                red *= correctionFactor;
                green *= correctionFactor;
                blue *= correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }

            return OzColor.FromArgb(color.A, (int)red, (int)green, (int)blue);
        }

        /// <summary>
        /// Returns one of 21 fixed colors for indexes 0 to 20, built from hex strings. Any other
        /// index, negative ones included, gives Black.
        /// </summary>
        public static OzColor MakeColor(int x)
        {
            if (x == 0)
            {
                return new OzColor("52D726");
            }
            else if (x == 1)
            {
                return new OzColor("FFEC00");
            }
            else if (x == 2)
            {
                return new OzColor("FF7300");
            }
            else if (x == 3)
            {
                return new OzColor("FF0000");
            }
            else if (x == 4)
            {
                return new OzColor("007ED6");
            }
            else if (x == 5)
            {
                return new OzColor("7CDDDD");
            }
            else if (x == 6)
            {
                return new OzColor("784284");
            }
            else if (x == 7)
            {
                return new OzColor("303060");
            }
            else if (x == 8)
            {
                return new OzColor("010A2D");
            }
            else if (x == 9)
            {
                return new OzColor("EE8666");
            }
            else if (x == 10)
            {
                return new OzColor("226B7C");
            }
            else if (x == 11)
            {
                return new OzColor("D1E4DE");
            }
            else if (x == 12)
            {
                return new OzColor("394440");
            }
            else if (x == 13)
            {
                return new OzColor("AD0000");
            }
            else if (x == 14)
            {
                return new OzColor("3A0003");
            }
            else if (x == 15)
            {
                return new OzColor("E7E0CE");
            }
            else if (x == 16)
            {
                return new OzColor("269DB2");
            }
            else if (x == 17)
            {
                return new OzColor("F98328");
            }
            else if (x == 18)
            {
                return new OzColor("FAD902");
            }
            else if (x == 19)
            {
                return new OzColor("2C251B");
            }
            else if (x == 20)
            {
                return new OzColor("808762");
            }
            else
            {
                return OzColor.Black;
            }
        }
    }
}
