/*
 * Radar chart control: it follows the same render and Refresh path as the bar chart, passing its
 * RadarChartData to RadarChartInit. The class is also a data contract, with Data as a member.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzGPC_RadarChart", Namespace = "Ozeki")]
    public class OzGPC_RadarChart : OzGPC_Chart
    {
        /// <summary>
        /// RadarChartData derives from LineChartData, so the line chart color type with point
        /// colors applies here.
        /// </summary>
        [DataMember(Name = "Data")]
        public RadarChartData Data;

        public OzGPC_RadarChart(RadarChartData data = null)
        {
            if (data == null)
            {
                data = new RadarChartData();
            }

            this.Data = data;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string temp = this.GenerateObjString(this.Data);

            if (!string.IsNullOrEmpty(temp))
            {
                this.OnLoad = "RadarChartInit('" + this.ID + "_canvas', " + temp + ");";
            }

            base.IndexB(r);
        }

        public override void Refresh()
        {
            // Nothing is sent before the first render has set Flag.
            if (this.Flag)
            {
                string temp = this.GenerateObjString(this.Data);

                if (!string.IsNullOrEmpty(temp))
                {
                    this.ExecuteInAllBrowsers("RadarChartInit('" + this.ID + "_canvas', " + temp + ");");
                }
            }
        }
    }
}
