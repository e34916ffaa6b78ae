namespace Ozeki
{
    /// <summary>
    /// Pie, doughnut or polar chart drawn by CircleChartInit; the variant comes from
    /// PieChartInfo.Type.
    /// </summary>
    public class OzGPC_PieChart : OzGPC_Chart
    {
        public PieChartInfo Data;

        /// <summary>
        /// The charts expect the data stored in a PieChartData instance. The PieChartData class 
        /// represents a chart point.
        /// </summary>
        /// <param name="data">An instance of the PieChartInfo class.</param>
        public OzGPC_PieChart(PieChartInfo data = null)
        {
            if (data == null)
            {
                data = new PieChartInfo();
            }

            this.Data = data;
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            string objString = this.GenerateObjString();

            if (!string.IsNullOrEmpty(objString))
            {
                this.OnLoad = "CircleChartInit('" + this.ID + "_canvas', " + objString + ");";
            }

            base.IndexB(r);
        }

        public override void Refresh()
        {
            if (this.Flag)
            {
                string objString = this.GenerateObjString();

                if (!string.IsNullOrEmpty(objString))
                {
                    this.ExecuteInAllBrowsers("CircleChartInit('" + this.ID + "_canvas', " + objString + ");");
                }
            }
        }

        /// <summary>
        /// Generates the object that represents the charts data (options, colors, labels).
        /// </summary>
        /// <returns>The object representing the charts data.</returns>
        private string GenerateObjString()
        {
            if (this.Data != null && this.Data.Data != null && this.Data.Data.Count > 0)
            {
                this.Data.Height = this.CSS.Box.Height;
                this.Data.Width = this.CSS.Box.Width;

                return this.Data.Serialize().Replace("'", "\\'").Replace("\"", "'");
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The check is repeated inside the lock so two concurrent calls dispose only once.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }
            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // Data is cleared before base disposal; a later render then produces no script.
                this.Data = null;

                base.Dispose();
            }
        }
    }
}
