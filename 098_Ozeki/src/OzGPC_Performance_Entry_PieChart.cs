/*
 * Entry whose row starts with a small 50x30px pie chart with tooltips off. ChartUpdates refreshes
 * that chart. Dispose releases and nulls the chart, then lets the base Dispose release Content and
 * the row.
 */
namespace Ozeki
{
    public class OzGPC_Performance_Entry_PieChart : OzGPC_PerformanceEntry
    {
        protected OzGPC_PieChart LittleChart { get; private set; }

        /// <summary>
        /// Static, so every pie-chart entry shares one log source.
        /// </summary>
        private static OzLogSource logSource = OzLogSource.Create("Performance icon");

        public OzGPC_Performance_Entry_PieChart() : base()
        {
            CSS.Box.Height = "45px";
            CSSUpdate();
            JS.Script.InitScript(OzScriptType.OnClick, null);

            LittleChart = new OzGPC_PieChart();
            LittleChart.AddClass("LittleChart");
            LittleChart.CSS.Box.Height = "30px";
            LittleChart.CSS.Box.Width = "50px";
            LittleChart.CSSUpdate();

            LittleChart.Data.ShowTooltips = false;

            HorizontalList = new OzGPC_List();
            HorizontalList.Orientation = OzListItemType.Horizontal;
            HorizontalList.Add(LittleChart);

            Add(HorizontalList);

            return;
        }

        public void ChartUpdates()
        {           
            LittleChart.Refresh();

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


                // HorizontalList is not handled here; the base Dispose releases it.
                if (LittleChart != null)
                {
                    LittleChart.Dispose();
                    LittleChart = null;
                }
                
                base.Dispose();
            }
        }
    }

}
