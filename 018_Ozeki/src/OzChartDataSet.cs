using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents a chart line
    /// </summary>
    [DataContract(Name = "ChartDataSet", Namespace = "Ozeki")]
    public class OzChartDataSet
    {
        /// <summary>
        /// One labelled point holding one or more values, one per series at that label.
        /// </summary>
        [DataMember(Name = "Label")]
        public string Label { get; private set; }

        [DataMember(Name = "Value")]
        public List<double> Value { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="label">The point's label</param>
        /// <param name="value">The value of the point</param>
        public OzChartDataSet(string label, double value)
        {
            this.Label = label;
            this.Value = new List<double>(new double[] { value });
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="label">The point's label</param>
        /// <param name="value">The values of the point</param>
        public OzChartDataSet(string label, List<double> value)
        {
            this.Label = label;
            // The list is stored by reference, so later changes by the caller show up in the
            // chart.
            this.Value = value;
        }

        public override string ToString()
        {
            // Value is a list, so this prints the list type name rather than the numbers.
            return this.Label + " " + this.Value;
        }
    }
}
