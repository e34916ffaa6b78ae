/*
 * Puts the application CPU panel and the total CPU panel into a full-page tab control, with the
 * application tab first under the brand name and "System" second. Update passes both flags to both
 * panels, and Dispose releases them under SYNC.
 */
namespace Ozeki
{
	public class OzGPC_CPU_Performance : OzGPC_Performance
	{
		private OzGPC_CPU_Total_Performance totalPerformance;
		private OzGPC_CPU_App_Performance appPerformance;

		public OzGPC_CPU_Performance()
			: base()
		{
			totalPerformance = new OzGPC_CPU_Total_Performance();
			appPerformance = new OzGPC_CPU_App_Performance();

			OzGPC_TabControl ozGPC_TabControl = new OzGPC_TabControl();
			ozGPC_TabControl.TabStyle = OzGPC_TabControl.TabControlStyle.Fullpage;
			ozGPC_TabControl.CSS.Box.Width = "100%";
			ozGPC_TabControl.CSSUpdate();

			OzGPC_List appTabHeader = OzGPC_Image.CreateIconWithName("OzekiLogo_top_menu.svg", Labeling.BrandName);
			ozGPC_TabControl.AddTab(new OzGPC_TabItem(appTabHeader, appPerformance));
			OzGPC_List list = OzGPC_Image.CreateIconWithName("CPU_top_menu.svg", "System");
			ozGPC_TabControl.AddTab(new OzGPC_TabItem(list, totalPerformance));
			Add(ozGPC_TabControl);
			CSS.Box.Width = "100%";
			CSSUpdate();
		}

		public override void Update(bool update, bool refresh)
		{
			// Both panels get the same flags, so with update false the application panel returns
			// at once without changing anything.
			totalPerformance.Update(update, refresh);
			appPerformance.Update(update, refresh);
		}

		public override void Dispose()
		{
			if (IsDisposed)
				return;
			lock (SYNC)
			{
				if (IsDisposed)
					return;

				if (totalPerformance != null)
				{
					totalPerformance.Dispose();
					totalPerformance = null;
				}
				if (appPerformance != null)
				{
					appPerformance.Dispose();
					appPerformance = null;
				}

				base.Dispose();
			}
		}
	}
}
