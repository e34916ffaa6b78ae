/*
 * Builds a report page that stacks a filter form above a report display and connects the two. The
 * content is created on the first Index request. GPC copies DataSource and FilterToConnectionID
 * into both child controls, and it must run before the event handlers can reach the display. When
 * Display is clicked, the form raises OnUpdateReport, and the handler stamps the fixed connection
 * onto the filter and passes it to the display. DisposeContent detaches both handlers from the
 * form.
 */
using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Data Reporting Visualization GPC
    /// </summary>
    public class OzDatabaseReportingVisualization : OzGPC_Container
    {
        OzGPC_DRV_SelectReport filterForm;
        OzGPC_DRV_DisplayReport dataDisplay;

        /// <summary>
        /// GPC reads these two fields only once, so they need to be set before the first Index
        /// request.
        /// </summary>
        public OzMessageReporter_Database DataSource;
        public string FilterToConnectionID;

        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            // The controls are built only once, so later requests reuse the same form, display and
            // handler subscriptions.
            if (Content == null) Content = GPC();
            return base.Index(r);
        }

        /// <summary>
        /// Creates the data visualization control
        /// </summary>
        /// <returns></returns>
        public OzGPC GPC()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Height = "100%";
            CSSUpdate();

            filterForm = new OzGPC_DRV_SelectReport();
            filterForm.OnUpdateReport += FilterForm_OnUpdateReport;
            filterForm.OnCreateTestData += FilterForm_OnCreateTestData;
            filterForm.FilterToConnectionID = FilterToConnectionID;
            filterForm.Build();

            dataDisplay = new OzGPC_DRV_DisplayReport();
            dataDisplay.DataSource = DataSource;
            dataDisplay.FilterToConnectionID = FilterToConnectionID;

            OzGPC_List dvList = new OzGPC_List();
            dvList.Orientation = OzListItemType.Vertical;
            dvList.Add(filterForm);
            dvList.Add(dataDisplay);

            return dvList;
        }

        void FilterForm_OnCreateTestData(object sender, EventArgs e)
        {
            dataDisplay.CreateTestData();
        }

        void FilterForm_OnUpdateReport(object sender, OzEventArgs<OzDRV_FilterData> e)
        {
            OzDRV_FilterData d = e.Item;
            // Whatever connection the filter carried is overwritten, so a null or empty
            // FilterToConnectionID is also sent on.
            d.ConnectionID = FilterToConnectionID;
            dataDisplay.Display(d);
        }

        protected override void DisposeContent()
        {
            base.DisposeContent();
            try
            {
                // filterForm is null if GPC never ran, and then there are no handlers to detach.
                if (filterForm == null) return;
                filterForm.OnUpdateReport -= FilterForm_OnUpdateReport;
                filterForm.OnCreateTestData -= FilterForm_OnCreateTestData;
            }
            catch { }
        }
    }
}
