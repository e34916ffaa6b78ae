using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The applications installed in the program. Each user's desktop gets a shortcut of every
    /// installed app that may go on desktops and that the user may open.
    /// </summary>
    public class OzAppMan_Installed : OzItemManager<OzC>
    {
        private static readonly object _sync = new object();
        private static OzAppMan_Installed _instance;

        public static OzAppMan_Installed Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    return _instance ??= new OzAppMan_Installed();
                }
            }
        }

        protected OzAppMan_Installed()
        {
            Name = "Installed applications";
        }

        public void InstallIfNotInstalled(OzApp app)
        {
            if (app == null || ContainsKey(app.ID)) return;
            Add(app);
        }

        /// <summary>
        /// Adds the missing shortcuts to the user's desktop; on a desktop that already existed the
        /// new ones are announced, so an open desktop shows them.
        /// </summary>
        public void InstallAppsOnUserDesktop(OzC user, bool desktopExisted)
        {
            OzDesktop desktop = user == null ? null : OzDesktopManager.Instance[user.ID];
            if (desktop == null) return;

            foreach (OzApp app in this.OfType<OzApp>().ToList())
            {
                if (!app.CanInstallOnDesktop) continue;
                if (app.AppSitemap != null && !app.AppSitemap.CanView(user.ID)) continue;
                desktop.AddShortCut(app.CreateShortCut(), desktopExisted);
            }
        }

        public void RemoveAppsFromUserDesktop(OzC user)
        {
            OzDesktop desktop = user == null ? null : OzDesktopManager.Instance[user.ID];
            if (desktop == null) return;

            foreach (OzApp app in this.OfType<OzApp>().ToList())
            {
                OzDesktopShortcut shortcut = desktop.GetShortcut(app.AppNameLabel());
                if (shortcut != null) desktop.DesktopShortcutManager.Remove(shortcut);
            }
        }
    }
}
