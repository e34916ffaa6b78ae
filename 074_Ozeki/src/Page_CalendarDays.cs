/*
 * Admin page with two tabs, one editing calendar day records and one editing day types, each a
 * grid with export and import. New day records in the insert form receive the DayTypeManager.
 * Deleting a day type strips its ID from every day and deletes days left with no type. Dispose
 * detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class Page_CalendarDays: OzGPC_TabControl
	{
		static readonly object _sync= new object();

		public OzItemManager<OzCalendarDayType> DayTypeManager;
		public OzItemManager<OzCalendarDay> DayManager;

		public Page_CalendarDays(OzItemManager<OzCalendarDayType> dayTypeManager, OzItemManager<OzCalendarDay> dayManager)
		{
			DayTypeManager= dayTypeManager;
			DayManager= dayManager;

			CSS.Box.Width= "100%";
			CSSUpdate();

			OzGPC gpc = AddTab(createTabPage_SpecialDays());
				gpc.CSS.Box.Height = "100%";
				gpc.CSSUpdate();

			OzGPC dt_gpc = AddTab(createTabPage_SpecialDayTypes());
			dt_gpc.CSS.Box.Height = "100%";
			dt_gpc.CSSUpdate();

			// Stays attached until Dispose detaches it.
			DayTypeManager.OnItemDeleted+= Days_OnItemDeleted;
		}

		OzGPC_TabItem createTabPage_SpecialDays()
		{
			// Kept in a field so Dispose can unhook the insert form handler.
			_gpcCalendarDayGwf= DayManager.Admin() as OzGPC_GWF<OzCalendarDay>;

			OzGPC_GridExportImport<OzCalendarDay> gpcExportImportSpecialDays= new OzGPC_GridExportImport<OzCalendarDay>
				(_gpcCalendarDayGwf.Grid, OzExportImportMode.Both, 
				".days", new OzExportImportTypes[1]);

			_gpcCalendarDayGwf.Grid.Model.ExportImport= gpcExportImportSpecialDays;

			_gpcCalendarDayGwf.Form.OnDataCreatedForInsertForm+= Form_OnDataCreatedForInsertForm;

			return new OzGPC_TabItem("Days", _gpcCalendarDayGwf);
		}

		private void Form_OnDataCreatedForInsertForm(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			(e.Item as OzCalendarDay).DayTypeManager= DayTypeManager;
		}

		OzGPC_TabItem createTabPage_SpecialDayTypes()
		{
			OzGPC_GWF<OzCalendarDayType> gwfSpecialDayTypes= DayTypeManager.Admin() as OzGPC_GWF<OzCalendarDayType>;

			OzGPC_GridExportImport<OzCalendarDayType> gpcExportImportSpecialDayTypes= new OzGPC_GridExportImport<OzCalendarDayType>
				(gwfSpecialDayTypes.Grid, OzExportImportMode.Both,
				".daytypes", new OzExportImportTypes[1]);

			gwfSpecialDayTypes.Grid.Model.ExportImport= gpcExportImportSpecialDayTypes;

			return new OzGPC_TabItem("Day types", gwfSpecialDayTypes);
		}

		OzGPC_GWF<OzCalendarDay> _gpcCalendarDayGwf;

		/// <summary>
		/// Runs under a static lock shared by all pages. If the event carries no item, the method
		/// returns at the first day that has a type list.
		/// </summary>
		void Days_OnItemDeleted(object sender, OzEventArgs<OzCalendarDayType> e)
		{
			lock(_sync)
			{
				foreach(OzCalendarDay day in DayManager.Select().Query())
				{
					if(day.DayType != null)
					{
						OzCalendarDayType dtype= e.Item;

						if(dtype == null)
							return;

						string id= dtype.ID;

						if(day.DayType.Contains(id))
							day.DayType.Remove(id);

						if(day.DayType.Count == 0)
							DayManager.Remove(day);
					}
				}
			}
		}

		/// <summary>
		/// Checks IsDisposed before and after taking SYNC. Detaches the day type deletion handler
		/// and, when the form exists, the insert handler, then calls the base Dispose.
		/// </summary>
		public override void Dispose()
		{
			if(IsDisposed)
				return;
			lock(SYNC)
			{
				if(IsDisposed)
					return;

				DayTypeManager.OnItemDeleted-= Days_OnItemDeleted;

				if(_gpcCalendarDayGwf != null && _gpcCalendarDayGwf.Form != null)
					_gpcCalendarDayGwf.Form.OnDataCreatedForInsertForm-= Form_OnDataCreatedForInsertForm;

				base.Dispose();
			}
		}
	}
}
