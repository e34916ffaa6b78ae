/*
 * Accepts P2P file uploads through an HTTP filter and periodically deletes uploaded files older
 * than the configured retention period. DoInitialize inserts the upload filter. DoStart schedules
 * Clean every five minutes on the background CPU thread, and DoStop removes that same scheduled
 * entry. The configuration is fetched from the config manager once, on first access, and then
 * cached. Clean walks the upload directory recursively and deletes each file whose last write time
 * lies before the current time minus the retention period.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("P2P file exchange server")]
    public class OzFeatureP2PFileExchangeServer : OzFeature
    {
        private OzConf_FeatureP2PFileExchange _fileExchangeConfig;
        /// <summary>
        /// Handle returned by Schedule; UnSchedule needs it to cancel the periodic cleanup.
        /// </summary>
        private OzHeartBeatEntry entry;
        
        protected override void DoInitialize()
        {
            OzLogger.Log(OzFeatureP2PFileExchangeServer.Instance.LogSource, LogLevel.Information, "------------------- Boot ----------------");
            OzWebserverGui.Instance.InsertFilter(OzHttpRequestFilterP2PFileUpload.Instance);
            base.DoInitialize();
        }

        private void Clean()
        {
            // If the upload directory does not exist, the sweep does nothing.
            if (Directory.Exists(this.FileExchangeConfig.UploadDirectory))
            {
                List<string> files = ZenbeNex.ListFilesRecursive(this.FileExchangeConfig.UploadDirectory);
                // Cutoff for deletion; for example, with a 7-day retention at 12:00 on the 10th
                // the cutoff is 12:00 on the 3rd, so a file last written on the 2nd is deleted.
                DateTime fileTime = OzDateTime.Now.AddMilliseconds(-this.FileExchangeConfig.TimeSpan.TotalMilliseconds);
                foreach (var file in files)
                {
                    // Errors on a single file are swallowed, so one locked or vanished file does
                    // not stop the rest of the sweep.
                    try
                    {
                        FileInfo fi = new FileInfo(file);
                        if (fi.LastWriteTime < fileTime)
                        {
                            fi.Delete();
                        }
                    }
                    catch
                    {
                    }

                }
            }
        }
        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureMyComputer.Instance, OzFeatureWebserver.Instance };
        }

        private static readonly object _sync = new object();
        private static OzFeatureP2PFileExchangeServer _instance;
        public static OzFeatureP2PFileExchangeServer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureP2PFileExchangeServer();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzFeatureP2PFileExchangeServer()
        {

            setupLogging();
        }
        private void setupLogging()
        {
            // The log source takes the type's nice name, "P2P file exchange server".
            this.M.LogSource = OzLogSource.Create(this.EntityDescription.NiceTypeName);
            OzLogConsumerFile.CreateLogFile(this.M.LogSource, System.IO.Path.Combine("P2P", "P2P file exchange"));
            OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
        }

        public OzConf_FeatureP2PFileExchange FileExchangeConfig
        {
            get
            {

                // After the first successful load the same object is returned; the defaultLoaded
                // flag is not used.
                if (_fileExchangeConfig != null)
                    return _fileExchangeConfig;
                bool defaultLoaded;
                _fileExchangeConfig = OzConfigManager.Instance.Select<OzConf_FeatureP2PFileExchange>("P2P_file_exchange", out defaultLoaded);
                return _fileExchangeConfig;
            }
        }


        protected override void DoStart()
        {
            Schedule();
            base.DoStart();
        }

        private void Schedule()
        {
            // Runs Clean every five minutes, and keeps the returned entry so that DoStop can
            // unschedule it.
            this.entry = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzFeatureP2PFileExchange/Schedule", Clean, TimeSpan.FromMinutes(5), false);
        }

        private void UnSchedule()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(this.entry);
        }


        protected override void DoStop()
        {
            UnSchedule();
            base.DoStop();
        }
    }
}
