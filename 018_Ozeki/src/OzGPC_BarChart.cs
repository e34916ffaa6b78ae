/*
 * Bar chart control: when there is data, it serializes its BarChartData into a BarChartInit call,
 * set as OnLoad at render and sent to all browsers on Refresh after the first render.
 */
namespace Ozeki
{
    public class OzGPC_BarChart : OzGPC_Chart
    {
        public BarChartData Data;

        /// <summary>
        /// A null argument is replaced by a new BarChartData, so Data is never null after
        /// construction.
        /// </summary>
        public OzGPC_BarChart(BarChartData data = null)
        {
            if (data == null)
            {
                data = new BarChartData();
            }

            this.Data = data;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string temp = this.GenerateObjString(this.Data);

            if (!string.IsNullOrEmpty(temp))
            {
                this.OnLoad = "BarChartInit('" + this.ID + "_canvas', " + temp + ");";
            }

            base.IndexB(r);
        }

        public override void Refresh()
        {
            if (this.Flag)
            {
                string temp = this.GenerateObjString(this.Data);

                if (!string.IsNullOrEmpty(temp))
                {
                    this.ExecuteInAllBrowsers("BarChartInit('" + this.ID + "_canvas', " + temp + ");");
                }
            }
        }
    }
}
