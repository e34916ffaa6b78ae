using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Line data; one LineChartColor per series, seeded with one default.
    /// </summary>
    [DataContract(Name = "LineChartData", Namespace = "Ozeki")]
    public class LineChartData : OzChartData
    {
        [DataMember(Name = "Color")]
        public List<LineChartColor> Color { get; set; }

        public LineChartData()
        {
            this.Color = new List<LineChartColor>(new LineChartColor[] { new LineChartColor() });
        }
    }

    /// <summary>
    /// Represents the default colors of a line. Can be used to change the default colors of a line.
    /// </summary>
    [DataContract(Name = "LineChartColor", Namespace = "Ozeki")]
    public class LineChartColor : OzChartColor
    {
        [DataMember(Name = "PointColor")]
        public OzColor PointColor { get; set; }

        [DataMember(Name = "PointStrokeColor")]
        public OzColor PointStrokeColor { get; set; }

        /// <summary>
        /// Constructor. Initialize the new instance with the default colors.
        /// </summary>
        public LineChartColor()
        {
            this.PointColor = OzColor.FromArgb(255, 151, 187, 205);
            this.PointStrokeColor = OzColor.White;
            this.HighlightFill = OzColor.White;
            this.HighlightStroke = OzColor.FromArgb(255, 151, 187, 205);
        }
    }
}
