namespace Ozeki
{
    /// <summary>
    /// Line chart component drawn by LineChartInit.
    /// </summary>
    public class OzGPC_LineChart : OzGPC_Chart
    {
        public LineChartData Data;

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
            // Returns before base.IndexB when there is no data, so the base render step and Flag
            // are skipped and Refresh stays inactive until a render with data.
            if (this.Data == null)
            {
                return;
            }
            if (this.Data.Count() == 0)
            {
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
