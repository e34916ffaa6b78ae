using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Serialization;
using System.Windows.Forms;

using System.Timers;

using Ozeki.CommunicationQualityTesting;
using Ozeki.Config;
using System.Linq.Expressions;
using OzekiEngineInterfaces;

#if CLIENT
using Ozeki.CommunicationQualityTesting.Client;
#else
using Ozeki.CommunicationQualityTesting.Host;
#endif

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzAppCameraRecorder")]
    public class OzAppCameraRecorder : OzApp
    {
        public const string Desktop_icon = "OzAppCameraRecorder_desktop.svg";

        #region Singleton
        private static readonly object _sync = new object();

        private static OzAppCameraRecorder _instance;

        public static OzAppCameraRecorder Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppCameraRecorder();
                        }
                    }
                }
                return _instance;
            }
        }
        public OzAppCameraRecorder() : base()
        {
        }
        #endregion

        #region Properties

        public override string AppName => "Camera Recorder";

        public override string Icon => Desktop_icon;

        #region Config

        public override OzItemManager<OzConf> GetConfigManager()
        {
            return OzCameraRecorderConfigManager.Instance;
        }

        public OzConf_CameraRecorder GetDefaultConfig()
        {
            return GetConfigManager().Select().Where(x => x is OzConf_CameraRecorder).First() as OzConf_CameraRecorder;
        }
        #endregion

        #endregion

        #region PageName

        public const string PageName_CameraRecorder_Home = "Home";
        public const string PageName_CameraRecorder_Split = "Split";
        public const string PageName_CameraRecorder_List = "List";
        public const string PageName_CameraRecorder_About = "About";

        public static List<Type> HomePages = new List<Type>();

        public string PageName_NavPanel_Cameras;
        public string PageName_NavPanel_RecordingJobs;
        public string PageName_NavPanel_Recordings;
        public string PageName_NavPanel_Cleanup;
        public string PageName_NavPanel_Events;

        #endregion

        public override OzVisibility GetVisiblity() { return OzVisibility.Hidden; }

        public void ConfigureCleanup(OzConf_CameraRecorder config)
        {
            if (config.Cleaning.EnableAutoClean)
            {
                OzCleanupManager.Instance.RegisterItemManager(OzVideoRecordingManager.Instance, config.Cleaning);
                OzCleanupManager.Instance.RegisterItemManager(OzCameraSnapshot_Manager.Instance, config.Cleaning);
            }
            else
            {
                OzCleanupManager.Instance.UnregisterItemManager(OzVideoRecordingManager.Instance);
                OzCleanupManager.Instance.UnregisterItemManager(OzCameraSnapshot_Manager.Instance);
            }
        }

        public override string ProductCode => "OZ2CAM";

        protected override void StopApp()
        {
            OzConnectionManager.Instance.OnItemDeleted -= Connection_OnItemDeleted;
        }

        protected override void StartApp()
        {
            setupLogging();

            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzRecordingJob), OzRecordingJobManager.Instance);

            // Configure default config
            var config = GetDefaultConfig();
            if (config != null)
            {
                ConfigureCleanup(config);
            }

            OzConnectionManager.Instance.OnItemDeleted += Connection_OnItemDeleted;
        }

        private void Connection_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            var camera = e.Item as OzC_CameraDevice;
            if (camera == null) { return; }

            OzRecordingJobManager.Instance.Remove(x => x.RecorderDeviceID == camera.ID);
        }

        private void setupLogging()
        {
            LogSource = OzLogSource.Create("Camera Recorder");
        }

        public OzLogSource LogSource { get; private set; }

        protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            _instance = this;
        }

        #region Page construction

        public override void CreatePages()
        {
            RegisterNavPanelPage(typeof(Page_CameraRecorder_Cameras));
            RegisterNavPanelPage(typeof(Page_CameraRecorder_RecordingJobs));
            RegisterNavPanelPage(typeof(Page_CameraRecorder_Recordings));
            RegisterNavPanelPage(typeof(Page_CameraRecorder_Cleanup));
            RegisterNavPanelPage(typeof(Page_CameraRecorder_Log));

            Instance.PageName_NavPanel_Cameras = PageName_CameraRecorder_Home + "&" + Page_CameraRecorder_Navigation.GetNodeUrl(typeof(Page_CameraRecorder_Cameras));
            Instance.PageName_NavPanel_RecordingJobs = PageName_CameraRecorder_Home + "&" + Page_CameraRecorder_Navigation.GetNodeUrl(typeof(Page_CameraRecorder_RecordingJobs));
            Instance.PageName_NavPanel_Recordings = PageName_CameraRecorder_Home + "&" + Page_CameraRecorder_Navigation.GetNodeUrl(typeof(Page_CameraRecorder_Recordings));
            Instance.PageName_NavPanel_Cleanup = PageName_CameraRecorder_Home + "&" + Page_CameraRecorder_Navigation.GetNodeUrl(typeof(Page_CameraRecorder_Cleanup));
            Instance.PageName_NavPanel_Events = PageName_CameraRecorder_Home + "&" + Page_CameraRecorder_Navigation.GetNodeUrl(typeof(Page_CameraRecorder_Log));

            this.AppSitemap = OzSiteMap.Instance.AddChild(this.AppName, OzVisibility.Hidden, "");
            AppSitemap.Prefix = AppName;
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
            AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);

            AppSitemap.SetTitle(new OzGPC_SessionContainer<OzGPC_TitleBarWithX>() { InitParam = new OzAppCameraRecorder[] { this } });

            AppSitemap.SetMenu(new OzGPC_AppMenu(CreateMenu()));

            var toolSet = new OzGPC_ToolbarForCameraRecorder(this, null);
            AppSitemap.SetToolbar(toolSet);

            var siteMapFile = AppSitemap.AddChild("File", OzVisibility.Visible, "");
            siteMapFile.AddChildType(PageName_CameraRecorder_Home, typeof(Page_CameraRecorder_Navigation), OzVisibility.Visible, "Home.svg");
            siteMapFile.AddChildType(PageName_CameraRecorder_Split, typeof(Page_CameraSplitViewManager), OzVisibility.Visible, "SplitviewCamera_top_menu.svg");
            siteMapFile.AddChildType(PageName_CameraRecorder_List, typeof(Page_CameraRecorder_CameraList), OzVisibility.Visible, "CameraList_top_menu.svg");
            siteMapFile.AddChildType(Instance.PageName_NavPanel_Events, "Events", typeof(Page_CameraRecorder_Navigation), OzVisibility.Visible, "Log_top_menu.svg");


            var siteMapEdit = AppSitemap.AddChild("Edit", OzVisibility.Visible, "");
            siteMapEdit.AddChildType(Instance.PageName_NavPanel_Cameras, "Cameras", typeof(Page_CameraRecorder_Navigation), OzVisibility.Visible, "Camera_top_menu.svg");
            siteMapEdit.AddChildType(Instance.PageName_NavPanel_RecordingJobs, "Recording jobs", typeof(Page_CameraRecorder_Navigation), OzVisibility.Visible, "RecordingJobs_top_menu.svg");
            siteMapEdit.AddChildType(Instance.PageName_NavPanel_Recordings, "Recordings", typeof(Page_CameraRecorder_Navigation), OzVisibility.Visible, "Cassette_top_menu.svg");
            siteMapEdit.AddChildType(Instance.PageName_NavPanel_Cleanup, "Cleanup", typeof(Page_CameraRecorder_Navigation), OzVisibility.Visible, "Cleanup_top_menu.svg");

            var siteMapHelp = AppSitemap.AddChild("Help", OzVisibility.Visible, "");
            siteMapHelp.AddChildTypeWithInitParam(PageName_CameraRecorder_About, typeof(Page_About), new OzAppLabeling_CameraRecorder[] { OzAppLabeling_CameraRecorder.Instance }, OzVisibility.Visible, "OzekiLogo_top_menu.svg");
        }
        #endregion
        #region Navigation

#region Navigation panel

        public static void RegisterNavPanelPage(Type page)
        {
            lock (_sync)
            {
                if (!HomePages.Contains(page))
                {
                    HomePages.Add(page);
                }
            }
        }
#endregion

#endregion
    }
}
