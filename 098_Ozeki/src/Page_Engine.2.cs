/*
 * The engine page: a flex-filling tab control with a Destinations tab that shows connections
 * filtered to the delivery engine's destinations. A Thread jobs tab is added only when
 * OzThreadPerformanceManager reports Enabled.
 */
namespace Ozeki
{
using System.Linq;

[OzA_Icon("Page_Engine_icon.svg")]
[OzA_NiceTypeName("Engine")]
[OzA_Description("Message dispatcher")]
public class Page_Engine: OzGPC_List
{
	#region constructors

	public Page_Engine()
	{
		CSS.Box.Display = BoxDisplay.Flex;

		CSSUpdate();

		Init();
	}

	#endregion

	#region methods

	void Init()
	{
		var tabControl = new OzGPC_TabControl();
		tabControl.CSS.Box.Flex = "1";
		tabControl.CSS.Box.Width = "100%";
		tabControl.CSSUpdate();

		_destinationGrid = new OzGPC_Grid<OzC>(OzConnectionManager.Instance, null, null, true);
		_destinationGrid.Display.SetTitleLabel("Destinations");
		_destinationGrid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
		SetDestinationFilter();

		var destFrame = new OzGPC_List() { Orientation = OzListItemType.Vertical_Stretched };
		destFrame.AddItems(_destinationGrid);

		tabControl.AddTab("Destinations", destFrame);

		if (OzThreadPerformanceManager.Instance.Enabled)
			tabControl.AddTab("Thread jobs", new Page_ThreadJobs());

		Add(tabControl);
	}

	void SetDestinationFilter()
	{
		// The filter captures the destination collection read at call time. RefreshGrid calls this
		// again before regenerating the table, so the grid matches a newly read list.
		var destList = OzMessageDeliveryEngine.Instance.Destinations;

		if (_destinationGrid == null)
			return;

		_destinationGrid.FilterManager.Filter.Default = x => destList.Contains(x);
	}

	void RefreshGrid()
	{
		SetDestinationFilter();
		_destinationGrid.GenerateTable(true);
	}

	public override void Dispose()
	{
		if (IsDisposed)
			return;

		lock(SYNC)
		{
			if (IsDisposed)
				return;

			// The grid is disposed and nulled inside the lock, after the second IsDisposed check.
			if (_destinationGrid != null)
			{
				_destinationGrid.Dispose();
				_destinationGrid = null;
			}

			base.Dispose();
		}
	}

	#endregion
	#region members

	OzGPC_Grid<OzC> _destinationGrid;

	#endregion
}
}
