/*
 * Builds the report selection form as two horizontal rows: a source, direction and format row with
 * a Display button, and a from–to date row. Build must be called after FilterToConnectionID is
 * set, because that field decides whether the source combo exists at all. A Display click copies
 * the selected option values and the dates, formatted as yyyy-MM-dd, into an OzDRV_FilterData and
 * raises OnUpdateReport. Each IndexB call refills the source combo from the current connections
 * and routing rules, so new entries show up on the next page load.
 */
using System;
using System.Linq;
using System.Data;

namespace Ozeki
{
    /// <summary>
    /// DRV_* means DataReportingVisualization_* - it is a UI for visualizing data from reports
    /// </summary>
    public class OzGPC_DRV_SelectReport : OzGPC_List
    {
        OzGPC_ComboBox<string> source;
        OzGPC_ComboBox<string> format;
        OzGPC_ComboBox<string> direction;
        /// <summary>
        /// When this is non-empty, no source combo is created and every report request uses "All
        /// messages" as its item.
        /// </summary>
        public string FilterToConnectionID;
        OzGPC_DatePicker from;
        OzGPC_DatePicker to;

        /// <summary>
        /// Format string: Count of Message aggregated per Day (Bar chart)
        /// </summary>
        public const string FMT_MessageCount_BARChart = "Message count (Bar)";

        /// <summary>
        /// Format string: Count of Messages aggregated per Day (Table)
        /// </summary>
        public const string FMT_MessageCount_Table = "Message count (Table)";

        /// <summary>
        /// Format string: Ratio of Connection in Type aggretaged per User (Pie)
        /// </summary>
        public const string FMT_UserDistribution_PIEChart = "User distribution (Pie)";

        /// <summary>
        /// Format string: Ratio of message delivery success types (Pie)
        /// </summary>
        public const string FMT_DeliverySuccess_PIEChart = "Delivery success (Pie)";


        /// <summary>
        /// The constructor only sets the layout; the rows are added by Build.
        /// </summary>
        public OzGPC_DRV_SelectReport()
        {
            Orientation = OzListItemType.Vertical;
            CSS.Box.Padding = "10px";
            ItemDistance = "5px";
            CSSUpdate();
        }

        /// <summary>
        /// The source and format row is added first, so it appears above the date range.
        /// </summary>
        public void Build()
        {
            Add(createSourceAndFormatRow());
            Add(createDatePickerRow());
        }

        OzGPC createSourceAndFormatRow()
        {
            OzGPC_List lst = new OzGPC_List();
            lst.Orientation = OzListItemType.Horizontal;
            lst.ItemDistance = "5px";
            lst.CSSUpdate();

            // When the form is tied to one connection, source stays null, and both
            // updateSourceCombo and btnDisplay_OnClick depend on that.
            if (string.IsNullOrEmpty(FilterToConnectionID))
            {
                source = createReportSourceCombo();
                updateSourceCombo();
                lst.Add(source);
            }

            direction = createDirectionCombo();
            lst.Add(direction);
            
            format = createFormatCombo();
            lst.Add(format);

            OzGPC_Button btnDisplay = new OzGPC_Button("Display");
            btnDisplay.JS.OnClick += btnDisplay_OnClick;
            lst.Add(btnDisplay);

            addCreateTestDataButton(lst);
            return lst;
        }

        void addCreateTestDataButton(OzGPC_List l)
        {
        }

        OzGPC createDatePickerRow()
        {
            OzGPC_List lst = new OzGPC_List();
            lst.Orientation = OzListItemType.Horizontal;
            lst.ItemDistance = "5px";
            lst.CSSUpdate();

            from = new OzGPC_DatePicker();
            // The range defaults to the past month up to now.
            from.Value = OzDateTime.Now.AddMonths(-1);
            lst.Add(from);

            OzGPC_Label lblHyph = new OzGPC_Label("-");
            lst.Add(lblHyph);

            to = new OzGPC_DatePicker();
            to.Value = OzDateTime.Now;
            lst.Add(to);

            return lst;
        }

        OzGPC_ComboBox<string> createReportSourceCombo()
        {
            OzGPC_ComboBox<string> cb = new OzGPC_ComboBox<string>();
            cb.CSS.Box.Height = "30px";
            cb.CSSUpdate();
            return cb;
        }

        void updateSourceCombo()
        {
            if (source == null) return;
            // The combo is cleared first, so repeated refreshes do not add the same options twice.
            source.Clear();

            source.AddOption("All messages");

            // Only connections that implement one of the three SMS interfaces are listed, sorted
            // by ID, and each value carries a prefix: a connection with ID abc becomes
            // "Connection: abc", and a rule named r1 later becomes "Route: r1".
            foreach (OzC c in OzConnectionManager.Instance.Select()
                .Where(x => x is IOzSMSApplication || x is IOzSMSConnection || x is IOzSMSNetConnection)
                .Query()
                .OrderBy(o => o.ID))
            {
                string v = "Connection: " + c.ID;
                source.AddOption(v);
            }
            foreach (OzRoutingRule r in OzRoutingRuleManager.Instance.Select().Query().OrderBy(o => o.Name))
            {
                string v = "Route: " + r.Name;
                source.AddOption(v);
            }

            source.Refresh();
        }

        OzGPC_ComboBox<string> createDirectionCombo()
        {
            OzGPC_ComboBox<string> cb = new OzGPC_ComboBox<string>();
            cb.CSS.Box.Height = "30px";
            cb.CSSUpdate();

            // The option text is passed unchanged as the Direction value.
            cb.AddOption("Both");
            cb.AddOption("In");
            cb.AddOption("Out");
            
            return cb;
        }

        OzGPC_ComboBox<string> createFormatCombo()
        {
            OzGPC_ComboBox<string> cb = new OzGPC_ComboBox<string>();
            cb.CSS.Box.Height = "30px";
            cb.CSSUpdate();

            // These constants are the option values, and they are copied verbatim into the
            // filter's Format.
            cb.AddOption(FMT_MessageCount_BARChart);
            cb.AddOption(FMT_MessageCount_Table);
            cb.AddOption(FMT_DeliverySuccess_PIEChart);
            return cb;
        }

        public event EventHandler<OzEventArgs<OzDRV_FilterData>> OnUpdateReport;

        void btnDisplay_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzDRV_FilterData d = new OzDRV_FilterData();
            // In fixed-connection mode the source combo was never created, so it is not read here.
            if (!string.IsNullOrEmpty(FilterToConnectionID))
                d.Item = "All messages";
            else
                d.Item = source.SelectedOption.Value;
                
            d.Format = format.SelectedOption.Value;
            d.Direction = direction.SelectedOption.Value;

            // The zero-padded yyyy-MM-dd form has the same shape as the day strings that the
            // reporters' SQL compares as text.
            d.Dayfrom = from.Value.ToString("yyyy-MM-dd");
            d.Dayto = to.Value.ToString("yyyy-MM-dd");

            // The null-conditional call skips raising the event when nobody has subscribed.
            OnUpdateReport?.Raise(this, new OzEventArgs<OzDRV_FilterData>(d));
        }

        public event EventHandler OnCreateTestData;
        void btnTestData_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OnCreateTestData?.Raise(this, new EventArgs());
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // The sources are refilled before rendering, so the list matches the current
            // connections and routes.
            updateSourceCombo();
            Refresh();
            base.IndexB(r);
        }
    }
}
