namespace Ozeki
{
    /// <summary>
    /// The app that shows the details pages of connections opened from other apps (e.g. the
    /// control panel's links lead to "/Connection/?a=..."). It has no desktop or start menu entry
    /// of its own.
    /// </summary>
    public class OzAppConnectionHost : OzApp
    {
        private static readonly object _sync = new object();
        private static OzAppConnectionHost _instance;

        public static OzAppConnectionHost Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppConnectionHost();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzAppConnectionHost()
        {
        }

        public override string AppName => "Connection";

        public override OzMessagingModeType MessagingMode => OzMessagingModeType.NonMessaging;

        protected override void SetupAccess()
        {
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
        }

        public override void CreatePages()
        {
            AppSitemap = OzSiteMap.Instance.AddChild(AppName, OzVisibility.Hidden, "");
            AppSitemap.Prefix = AppName;
            AppSitemap.AddDetailsPage<OzC>(typeof(Page_ConnectionDetails), deletePage: true);
        }
    }
}
