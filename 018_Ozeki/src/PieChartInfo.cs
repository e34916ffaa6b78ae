using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The "PieChartInfo" object contains the data and options for the pie chart.
    /// </summary>
    [DataContract(Name = "PieChartInfo", Namespace = "Ozeki")]
    public class PieChartInfo
    {
        [DataMember(Name = "Data")]
        public List<PieChartData> Data { get; set; }

        [DataMember(Name = "Width")]
        public string Width { get; set; }

        [DataMember(Name = "Height")]
        public string Height { get; set; }

        [DataMember(Name = "MaxCount")]
        public int MaxCount { get; set; }

        [DataMember(Name = "ShowTooltips")]
        public bool ShowTooltips { get; set; }

        [DataMember(Name = "Type")]
        public PieChartType Type { get; set; }

        private object sync = new object();

        public PieChartInfo()
        {
            this.Data = new List<PieChartData>();
            this.Width = "640px";
            // The default is square, unlike the 640 by 450 bar and line data, but it is
            // overwritten from the component's CSS box when rendered.
            this.Height = "640px";
            this.MaxCount = 20;
            this.ShowTooltips = true;
            this.Type = PieChartType.Doughnut;
        }

        /// <summary>
        /// Adds a DataSet.
        /// </summary>
        /// <param name="data">data</param>
        public void Add(PieChartData data)
        {
            if (data == null)
            {
                return;
            }

            lock (this.sync)
            {
                // Checks whether the number of the points of the chart data exceeded the
                // maximum.
                if (this.Data.Count > this.MaxCount)
                {
                    // Removes the oldest point.
                    this.Data.RemoveAt(0);
                }

                // Adds the new point.
                this.Data.Add(data);
            }
        }

        /// <summary>
        /// Serializes this pie chart info instance to JSON.
        /// </summary>
        /// <returns>
        /// The serialized JSON string.
        /// </returns>
        public string Serialize()
        {
            lock (this.sync)
            {
                return OzSerialize.SerializeJsonToString(this);
            }
        }

        /// <summary>
        /// Deletes all the DataSets stored in this data instance.
        /// </summary>
        public void Clear()
        {
            lock (this.sync)
            {
                this.Data.Clear();
            }
        }
    }

    /// <summary>
    /// The nice names are the type strings sent to the client.
    /// </summary>
    public enum PieChartType : byte
    {
        [OzA_NiceTypeName("pie")]
        Pie = 0,

        [OzA_NiceTypeName("doughnut")]
        Doughnut,

        [OzA_NiceTypeName("polar")]
        Polar
    }
}
