/*
 * Line chart control: it serializes its LineChartData into a LineChartInit call, set as OnLoad at
 * render and sent to all browsers on Refresh once the control has rendered. With no data sets,
 * neither path sends the call.
 */
namespace Ozeki
{
    public class OzGPC_LineChart : OzGPC_Chart
    {
        public LineChartData Data;

        /// <summary>
        /// A null argument is replaced by a new LineChartData, so Data is non-null after
        /// construction.
        /// </summary>
        public OzGPC_LineChart(LineChartData data = null)
        {
            if (data == null)
            {
                data = new LineChartData();
            }

            this.Data = data;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // When there is no data, only the base render step runs, so the chart element exists
            // and Refresh can push data added later.
            if (this.Data == null)
            {
                base.IndexB(r);
                return;
            }
            if (this.Data.Count() == 0)
            {
                base.IndexB(r);
                return;
            }

            string temp = this.GenerateObjString(this.Data);

            if (!string.IsNullOrEmpty(temp))
            {
                this.OnLoad = "LineChartInit('" + this.ID + "_canvas', " + temp + ");";
            }

            base.IndexB(r);
        }

        public override void Refresh()
        {
            if (this.Flag)
            {
                // Returning here when there are no data sets sends nothing, so browsers keep the
                // chart as it was.
                if (this.Data.Count() == 0)
                {
                    return;
                }

                string temp = this.GenerateObjString(this.Data);

                if (!string.IsNullOrEmpty(temp))
                {
                    this.ExecuteInAllBrowsers("LineChartInit('" + this.ID + "_canvas', " + temp + ");");
                }
            }
        }
    }
}
