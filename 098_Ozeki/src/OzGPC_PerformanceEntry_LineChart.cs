/*
 * Entry whose row starts with a small 50x30px line chart that has no scale and no tooltips.
 * ChartUpdate refreshes the chart and does nothing once the chart has been disposed. Dispose
 * releases the chart and the row, then calls the base Dispose, which finds HorizontalList already
 * null.
 */
namespace Ozeki
{
    public class OzGPC_PerformanceEntry_LineChart : OzGPC_PerformanceEntry
    {
        protected OzGPC_LineChart LineChart { get; private set; }

        public OzGPC_PerformanceEntry_LineChart() : base()
        {
            CSS.Box.Height = "45px";
            CSSUpdate();
            JS.Script.InitScript(OzScriptType.OnClick, null);

            LineChart = new OzGPC_LineChart();

            LineChart.AddClass("LittleChart");
            // Keeps at most 60 points in the series.
            LineChart.Data.MaxCount = 60;
            LineChart.Data.Options.ShowScale = false;
            LineChart.Data.Options.ShowTooltips = false;
            LineChart.Data.Options.ScaleStepWidth = 10;
            LineChart.Data.Options.ScaleStartValue = 0;


            // With the override on, the scale starts at 0 and has 10 steps of 10, so the axis is
            // fixed at 0 to 100 whatever the data.
            LineChart.Data.Options.ScaleOverride = true;
            LineChart.Data.Options.ScaleSteps = 10;

            LineChart.CSS.Box.Height = "30px";
            LineChart.CSS.Box.Width = "50px";
            LineChart.CSSUpdate();

            HorizontalList = new OzGPC_List();
            HorizontalList.Orientation = OzListItemType.Horizontal;
            HorizontalList.Add(LineChart);

            Add(HorizontalList);

            return;
        }

        public void ChartUpdate()
        {
            // LineChart is null after Dispose, so later calls return here.
            if (LineChart == null)
            {
                return;
            }

            LineChart.Refresh();

            return;
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed == true)
                { return; }

                if (LineChart != null)
                {
                    LineChart.Dispose();
                    LineChart = null;
                }

                // Nulled here, so the base Dispose skips the row.
                if (HorizontalList != null)
                {
                    HorizontalList.Dispose();
                    HorizontalList = null;
                }

                base.Dispose();
            }
        }
    }
}
