/*
 * Shows message engine state as tabs of connection grids. Destinations lists connections found in
 * the delivery engine's Destinations, and Sources lists connections with outgoing queue items. A
 * Thread jobs tab is added only when thread performance tracking is enabled. Both grids read
 * OzConnectionManager and narrow it with a default filter. Each refresh click rebuilds that filter
 * before regenerating the table, so the rows reflect the state at the last refresh.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
	[OzA_Icon("Page_Engine_icon.svg")]
	[OzA_NiceTypeName("Engine")]
	[OzA_Description("Message dispatcher")]
	public class Page_Engine : OzGPC_List
	{
		public Page_Engine():base()
		{
			// Flex display together with the tab control's flex of 1 lets the tabs fill the
			// available space.
			CSS.Box.Display = BoxDisplay.Flex;
			CSSUpdate();
			Init();
		}

		private void Init()
		{
			var tabs = new OzGPC_TabControl(TabPosition.Top);
			tabs.CSS.Box.Flex = "1";
			tabs.CSS.Box.Width = "100%";
			tabs.CSSUpdate();
			tabs.AddTab(createTabDestinations());
			tabs.AddTab(createTabSources());
			if (OzThreadPerformanceManager.Instance.Enabled)
				tabs.AddTab("Thread jobs", new Page_ThreadJobs());
			Add(tabs);
		}

		private OzGPC_Grid<OzC> _destinationGrid;
		private OzGPC_TabItem createTabDestinations()
		{
			_destinationGrid = new OzGPC_Grid<OzC>(OzConnectionManager.Instance);
			_destinationGrid.Display.SetTitleLabel("Destinations");
			_destinationGrid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
			_destinationGrid.OnRefreshButtonClicked += _destinationGrid_OnRefreshButtonClicked;

			SetDestinationFilter();

			var y = new OzGPC_List { Orientation = OzListItemType.Vertical_Stretched };
			y.AddItems(_destinationGrid);

			return new OzGPC_TabItem("Destinations", y);
		}

		private void _destinationGrid_OnRefreshButtonClicked(object sender, EventArgs e)
		{
			SetDestinationFilter();
			_destinationGrid.GenerateTable(true);
			_destinationGrid.Refresh();
		}

		private void SetDestinationFilter()
		{
			// The filter lambda captures the collection read here and calls Contains on it
			// whenever the filter runs.
			var destinationList = OzMessageDeliveryEngine.Instance.Destinations;
			if (_destinationGrid == null) return;
			_destinationGrid.FilterManager.Filter.Default = x => destinationList.Contains(x);
		}

        private OzGPC_Grid<OzC> _sourcesGrid;
        private OzGPC_TabItem createTabSources()
        {
            _sourcesGrid = new OzGPC_Grid<OzC>(OzConnectionManager.Instance);
            _sourcesGrid.Display.SetTitleLabel("Sources");
            _sourcesGrid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
            _sourcesGrid.OnRefreshButtonClicked += _sourcesGrid_OnRefreshButtonClicked;

            SetSorucesFilter();

            var y = new OzGPC_List { Orientation = OzListItemType.Vertical_Stretched };
            y.AddItems(_sourcesGrid);

            return new OzGPC_TabItem("Sources", y);
        }

        private void _sourcesGrid_OnRefreshButtonClicked(object sender, EventArgs e)
        {
            SetSorucesFilter();
            _sourcesGrid.GenerateTable(false);
            _sourcesGrid.Refresh();
        }

        private void SetSorucesFilter()
        {
			// The ready-source set is built here and captured by the filter lambda. The refresh
			// handler rebuilds it on each click.
			var readySources = OzConnectionManager.Instance.Select().Where(c => IsCReadyToSend(c)).Query();			
			if (_sourcesGrid == null) return;
			_sourcesGrid.FilterManager.Filter.Default = x => readySources.Contains(x);
		}

		/// <summary>
		/// A connection counts as ready only when the Msg, Qm and Out chain is non-null and Out
		/// holds at least one item. Any null link or an empty Out returns false.
		/// </summary>
		public bool IsCReadyToSend(OzC c)
		{
			if (c == null || c.Msg == null || c.Msg.Qm == null || c.Msg.Qm.Out == null)
			{
				return false;
			}
			if (c.Msg.Qm.Out.Count == 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the same double IsDisposed check around SYNC, disposing the destination grid before
		/// base.Dispose.
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC)
			{
				if (IsDisposed) return;

				if (_destinationGrid != null)
				{
					_destinationGrid.Dispose();
					_destinationGrid = null;
				}
				base.Dispose();
			}
		}
	}
}
