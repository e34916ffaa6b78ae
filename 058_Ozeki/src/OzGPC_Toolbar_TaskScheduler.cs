/*
 * Builds the task scheduler's toolbar: a Home button, then Calendar and Days, then Log, with
 * separators between the groups. Every button links to the app's root path, "/" followed by the
 * app name.
 */
using Ozeki;

public class OzGPC_Toolbar_TaskScheduler : OzGPC_Toolbar
{
	public OzGPC_Toolbar_TaskScheduler(OzApp app, OzGPC rightContent = null)
		: base(rightContent)
	{
		string urlOfThisApp = "/" + app.AppName;
		AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"), false, false, urlOfThisApp);
		AddSeparator();
		AddIcon("Calendar", new OzGPC_ToolbarButton("SchedulerCalendar.svg", "Calendar"), false, false, urlOfThisApp);
		AddIcon("Days", new OzGPC_ToolbarButton("Sun_with_Glasses_top_menu.svg", "Days"), false, false, urlOfThisApp);
		AddSeparator();
		AddIcon("Log", new OzGPC_ToolbarButton("Log_top_menu.svg", "Log"), false, false, urlOfThisApp);
	}
}
