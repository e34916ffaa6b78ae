/*
 * Serializable bar chart models: BarChartData adds a list of colors to the shared chart data and
 * starts it with one default color, and BarChartDataSet pairs a label with one value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Bar chart data model
    /// </summary> 
    [DataContract(Name = "BarChartData", Namespace = "Ozeki")]
    public class BarChartData : OzChartData
    {
        [DataMember(Name = "Color")]
        public List<OzChartColor> Color { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public BarChartData()
        {
            // The list starts with exactly one OzChartColor, so a chart serialized without setting
            // colors still carries a default.
            this.Color = new List<OzChartColor>(new OzChartColor[] { new OzChartColor() });
        }
    }

    [DataContract(Name = "BarChartDataSet", Namespace = "Ozeki")]
    public class BarChartDataSet
    {
        [DataMember(Name = "Label")]
        public string Label { get; private set; }

        [DataMember(Name = "Data")]
        public double Data { get; private set; }

        public BarChartDataSet(string label, double data)
        {
            this.Label = label;
            this.Data = data;
        }
    }
}
