/*
 * Data contracts for chart colors: OzChartColor holds fill, stroke and highlight colors, a
 * gradient, and a Type saying which fill kind is chosen, and OzChartGradientColor holds the two
 * gradient ends. The OzChartColor constructor assigns every one of its members, so a new instance
 * serializes complete.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "ChartColor", Namespace = "Ozeki")]
    public class OzChartColor
    {
        [DataMember(Name = "FillColor")]
        public OzColor FillColor { get; set; }

        [DataMember(Name = "Gradient")]
        public OzChartGradientColor Gradient { get; set; }

        [DataMember(Name = "StrokeColor")]
        public OzColor StrokeColor { get; set; }

        [DataMember(Name = "HighlightFill")]
        public OzColor HighlightFill { get; set; }

        [DataMember(Name = "HighlightStroke")]
        public OzColor HighlightStroke { get; set; }

        [DataMember(Name = "Type")]
        public OzColorType Type { get; set; }

        public OzChartColor()
        {
            this.FillColor = OzColor.FromArgb(255, 9, 205, 250);
            // Must follow the FillColor assignment, because the gradient's From end is built from
            // FillColor.
            this.Gradient = new OzChartGradientColor(this.FillColor, OzColor.FromArgb(255, 15, 101, 122));
            this.Type = OzColorType.Gradient;

            this.StrokeColor = OzColor.FromArgb(204, 151, 187, 205);
            this.HighlightFill = OzColor.FromArgb(191, 151, 187, 255);
            this.HighlightStroke = OzColor.FromArgb(255, 151, 187, 255);
        }
    }

    [DataContract(Name = "ChartGradientColor", Namespace = "Ozeki")]
    public class OzChartGradientColor
    {
        [DataMember(Name = "To")]
        public OzColor To { get; set; }

        [DataMember(Name = "From")]
        public OzColor From { get; set; }

        /// <summary>
        /// Takes the start color first and the end color second, and stores each in the matching
        /// property.
        /// </summary>
        public OzChartGradientColor(OzColor from, OzColor to)
        {
            this.From = from;
            this.To = to;
        }
    }
}
