/*
 * Wraps the application and system memory panels in a full-page tab control, with the application
 * tab first and the system tab second. Every Update is forwarded to both panels, whichever tab is
 * showing.
 */
namespace Ozeki
{
public class OzGPC_RAM_Performance: OzGPC_Performance
{
	#region members

	OzGPC_RAM_Total_Performance totalPerformance = null;
	OzGPC_RAM_App_Performance appPerformance = null;

	#endregion

	#region constructors

	public OzGPC_RAM_Performance()
	{
		totalPerformance = new OzGPC_RAM_Total_Performance();
		appPerformance = new OzGPC_RAM_App_Performance();

		var tabControl = new OzGPC_TabControl();
		tabControl.TabStyle = OzGPC_TabControl.TabControlStyle.Fullpage;
		tabControl.CSS.Box.Width = "100%";
		tabControl.CSSUpdate();


		var appTabIcon = OzGPC_Image.CreateIconWithName("OzekiLogo_top_menu.svg", Labeling.BrandName);
		tabControl.AddTab(new OzGPC_TabItem(appTabIcon, appPerformance));
		
		var totalTabIcon = OzGPC_Image.CreateIconWithName("RAM_top_menu.svg", "System");
		tabControl.AddTab(new OzGPC_TabItem(totalTabIcon, totalPerformance));


		Add(tabControl);
	}

	#endregion

	#region methods

	public override void Update(bool update, bool refresh)
	{
		// Both panels get the same flags, so the hidden tab keeps its rows current too.
		totalPerformance.Update(update, refresh);
		appPerformance.Update(update, refresh);
	}


	public override void Dispose()
	{
		if(IsDisposed)
		{
			return;
		}

		lock(SYNC)
		{
			if(IsDisposed)
			{
				return;
			}

			// The children are disposed and nulled before base.Dispose; the tab control is not
			// held in a field.
			if(totalPerformance != null)
			{
				totalPerformance.Dispose();
				totalPerformance = null;
			}
			
			if(appPerformance != null)
			{
				appPerformance.Dispose();
				appPerformance = null;
			}


			base.Dispose();
		}
	}
	#endregion
}
}
