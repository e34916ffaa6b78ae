/*
 * Stops the cluster on every computer once the best cluster license has expired. The check runs on
 * a background schedule that Install sets up.
 */
using System;
namespace Ozeki
{
    public class OzClusterServicePeriodInspector
    {
        private static readonly object _sync = new object();
        private static OzClusterServicePeriodInspector _instance;
        public void Install()
        {
            // Registers checkServicePeriod under a fixed name on the asynchronous CPU background
            // thread, with a five-minute TimeSpan.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzClusterServicePeriodInspector/Check",
                checkServicePeriod, TimeSpan.FromMinutes(5), false
                );
        }
        private void checkServicePeriod()
        {
            // Both guards must pass before anything happens. An unexpired license, or a cluster
            // that is not started, makes the check a no-op, so a cluster that is already stopped
            // is not stopped or logged about again at each run.
            if (!OzFeatureCluster.Instance.GetBestLicense().IsExpired)
            {
                return;
            }
            if (!OzClusterManager.Instance.IsStarted)
            {
                return;
            }
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, 
                "Your cluster license has expired. Stopping cluster services.");
            OzClusterManager.Instance.StopClusterOnAllComputers();
        }
        public static OzClusterServicePeriodInspector Instance
        {
            get
            {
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
                    _instance = new OzClusterServicePeriodInspector();
                    return _instance;
                }
            }
        }
        protected OzClusterServicePeriodInspector() { }
    }
}
