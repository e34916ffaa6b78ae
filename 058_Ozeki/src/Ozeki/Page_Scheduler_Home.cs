/*
 * Home page of the scheduler: a full-page tab control with one grid of repeated tasks and one of
 * one-time tasks. Each tab takes the admin grid from its task manager and attaches export and
 * import in both directions, each with its own file extension. The constructor also points the
 * shared LogSourceGPC at the app's log source.
 */
using Ozeki;
using Ozeki.Base;
using Ozeki.Extension.Business;
using Ozeki.GPC;
using Ozeki.Common;

namespace Ozeki
{
    public class Page_Scheduler_Home : OzGPC_TabControl
    {
        public Page_Scheduler_Home() : base(TabPosition.Top, TabControlStyle.Fullpage)
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();
            this.AddTab(createTabPage_RepatedTasks());
            this.AddTab(createTabPage_OneTimeTasks());
            OzGPC.LogSourceGPC = OzAppScheduler.Instance.LogSource;
        }

        OzGPC_TabItem createTabPage_RepatedTasks()
        {
            // Admin() is cast through object to the typed grid wrapper; the cast throws if it
            // returns another type.
            var gwf = (OzGPC_GWF<OzRepeatedTask>)(OzRepeatedTaskManager.Instance.Admin() as object);
            OzGPC_GridExportImport<OzRepeatedTask> imp = new OzGPC_GridExportImport<OzRepeatedTask>(gwf.Grid, OzExportImportMode.Both, ".ozscrts", new OzExportImportTypes[1]);
            gwf.Grid.Model.ExportImport = imp;
            return new OzGPC_TabItem("Repeated task", gwf);
        }

        OzGPC_TabItem createTabPage_OneTimeTasks()
        {
            var gwf = (OzGPC_GWF<OzOneTimeTask>)(OzOneTimeTaskManager.Instance.Admin() as object);
            OzGPC_GridExportImport<OzOneTimeTask> imp = new OzGPC_GridExportImport<OzOneTimeTask>(gwf.Grid, OzExportImportMode.Both, ".ozscots", new OzExportImportTypes[1]);
            gwf.Grid.Model.ExportImport = imp;
            return new OzGPC_TabItem("One time task", gwf);
        }
    }

}
