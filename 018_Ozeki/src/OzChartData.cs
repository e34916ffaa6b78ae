using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base class of the OzGPC_Chart data classes.
    /// </summary>
    [DataContract(Name = "ChartData", Namespace = "Ozeki")]
    public class OzChartData
    {
        /// <summary>
        /// Kept private so callers go through Add, Clear and SetData, but still serialized under
        /// the name DataSet.
        /// </summary>
        [DataMember(Name = "DataSet")]
        private List<OzChartDataSet> Data { get; set; }

        public List<OzChartDataSet> GetDataSet
        {
            get
            {
                return this.Data;
            }
        }

        /// <summary>
        /// set the data
        /// </summary>
        public void SetData(List<OzChartDataSet> data)
        {
            this.Data = data;
        }

        /// <summary>
        /// Returns the number of the OzChartDataSets stored in this chart data.
        /// </summary>
        /// <returns>Number of the OzChartDataSets stored in this chart data.</returns>
        public int Count()
        {
            if (this.Data == null)
            {
                return 0;
            }
            else
            {
                return this.Data.Count;
            }
        }

        /// <summary>
        /// Add removes the oldest point only once Count exceeds MaxCount, so the list settles at
        /// MaxCount + 1 points: with 20, the 22nd Add drops the first and leaves 21.
        /// </summary>
        [DataMember(Name = "MaxCount")]
        public int MaxCount { get; set; }

        [DataMember(Name = "Width")]
        public string Width { get; set; }

        [DataMember(Name = "Height")]
        public string Height { get; set; }

        [DataMember(Name = "Options")]
        public OzChartOptions Options { get; set; }

        public OzChartData()
        {
            this.MaxCount = 20;
            this.Data = new List<OzChartDataSet>();
            // These sizes are overwritten from the component's CSS box each time the chart is
            // rendered.
            this.Width = "640px";
            this.Height = "450px";
            this.Options = new OzChartOptions();
        }

        /// <summary>
        /// Adds a DataSet.
        /// </summary>
        /// <param name="data">data</param>
        public void Add(OzChartDataSet data)
        {
            if (data == null)
            {
                return;
            }

            lock (this.Data)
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
        /// Deletes all the DataSets stored in this data instance.
        /// </summary>
        public void Clear()
        {
            if (this.Data == null)
            {
                return;
            }

            lock (this.Data)
            {
                this.Data.Clear();
            }
        }

        /// <summary>
        /// Serializes this chart data instance to JSON.
        /// </summary>
        /// <returns>
        /// The serialized JSON string.
        /// </returns>
        public string Serialize()
        {
            // The lock keeps Add and Clear from changing the list while it is being written to
            // JSON.
            lock (this.Data)
            {
                return OzSerialize.SerializeJsonToString(this);
            }
        }
    }
}
