/*
 * Feature that starts every installed OzApp when it starts, after its dependencies the webserver,
 * desktop and communication features. Each app is started and connected in the connection manager
 * and then has SafeStart called, and the static Started flag is set once all have been processed.
 * On stop it stops every installed item. The single instance is created lazily under a lock.
 */
using System;
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("Apps")]
    public class OzFeatureApps : OzFeature
    {
        public String PageName_SystemEvents;
        public String PageName_SystemReset;
        public String PageName_ProductActivation;

        private static readonly object _sync = new object();

        public const String Pagename_Documentation = "www.product-docs.example";
        public const string PageName_HelpGeneral = "Help";

        private bool _nodesAdded = false;
        public static bool Started = false;

        protected override void DoAddSitemapNodes()
        {
            // The page names are set only on the first call; later calls leave them unchanged.
            if (_nodesAdded)
            {
                return;
            }
            
            PageName_SystemEvents = "Events";
            PageName_SystemReset = "Help&" + Page_Help.GetNodeUrl(typeof(Page_SystemReset));
     
            _nodesAdded = true;
        }


        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureWebserver.Instance, OzFeatureDesktop.Instance, OzFeatureCommunication.Instance, OzFeatureWebserver.Instance };
        }

        protected override void DoStart()
        {           
            startApps();
            Started = true;
        }

        private void startApps()
        {
            foreach (OzC app in OzAppMan_Installed.Instance.Select().Where(x => x is OzApp).Query())
            {                
                DateTime started = OzDateTime.Now;

                OzConnectionManager.Instance.StartC(app);
                OzConnectionManager.Instance.ConnectC(app);

                ((OzApp)app).SafeStart();

                // A slow start is only logged, with the elapsed time in seconds; startup then
                // continues with the next app.
                if (started.AddSeconds(3) < OzDateTime.Now)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Info, "App startup too slow: " + app.ID + ". " + (OzDateTime.Now - started).TotalSeconds + " sec.");
                }

            }
        }

        protected override void DoStop()
        {
            stopApps();
            base.DoStop();
        }

        private void stopApps()
        {            
            // Unlike startup, this loop is not filtered to OzApp, so every installed item is
            // stopped.
            foreach (OzC app in OzAppMan_Installed.Instance.Select().Query())
            {
                app.Stop();                
            }
        }

        public static OzFeatureApps Instance
        {
            get
            {
                // Double-checked: the unlocked read serves the common case, and the second check
                // inside the lock keeps two threads from each creating an instance.
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzFeatureApps();
                    return _instance;
                }
            }
        }
        private static OzFeatureApps _instance;

        private OzFeatureApps()
        {
        }
    }
}
