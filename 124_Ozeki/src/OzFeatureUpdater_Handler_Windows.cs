/*
 * Installs an unpacked update on Windows and restarts the program. Before a new copy goes in, each
 * existing file beside the executable is renamed with an obsolete marker and the master version. A
 * later run moves those renamed files into versioned backup folders. How the restart happens
 * depends on the run mode: console mode relaunches the executable elevated, and user-interface
 * mode closes every running client before restarting the Windows service through an elevated
 * command prompt. Both paths end this process. Service start and stop find the service lazily
 * through LoadServiceConfig, which fills the shared fields _isServiceExists and _serviceCtrl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Ozeki
{
    public class OzFeatureUpdater_Handler_Windows : OzFeatureUpdater_Handler
    {
        /// <summary>
        /// CopyFiles puts this marker between a file's base name and the version.
        /// CollectObsoleteFiles finds renamed files by it and strips it again, so both methods
        /// depend on the same text.
        /// </summary>
        private const string OBSOLETE = "_obsolete_";
        /// <summary>
        /// Set by LoadServiceConfig. While it is false, StartRunningService and StopRunningService
        /// call LoadServiceConfig again before they use _serviceCtrl.
        /// </summary>
        private bool _isServiceExists;
        /// <summary>
        /// Number of client processes whose exit is still awaited. Item_Exited counts it down and
        /// restarts when it reaches zero.
        /// </summary>
        private int _processCount;
        private OzConf_WebServer _serviceConfig;
        private ServiceController _serviceCtrl;

        /// <summary>
        /// The constructor is private, so this is the only way to create the handler and make it
        /// the shared instance.
        /// </summary>
        public static void TakeOver()
        {
            SetInstance(new OzFeatureUpdater_Handler_Windows());
        }

        private OzFeatureUpdater_Handler_Windows() { }

        protected override void CopyFiles(List<string> unzippedFiles)
        {
            FileInfo assemblyFile = new FileInfo(ZenbeNex.Exefile);
            if (!assemblyFile.Exists) { return; }
            string assemblyPath = assemblyFile.DirectoryName;
            Version setupVersion = OzFeatureMyComputer.MasterVersion;
            foreach (string file in unzippedFiles)
            {
                try
                {
                    if (!File.Exists(file)) { continue; }

                    FileInfo fileInfo = new FileInfo(file);
                    string fileName = fileInfo.Name;
                    string destFile = Path.Combine(assemblyPath, fileName);
                    if (!File.Exists(destFile)) { continue; }

                    string renameTo = fileName.Replace(fileInfo.Extension, string.Empty) + $"{OBSOLETE}{setupVersion}" + fileInfo.Extension;
                    string targetRenameTo = Path.Combine(assemblyPath, renameTo);
                    // File.Move won't replace an existing file, so a renamed copy left from an
                    // earlier run with the same version is deleted first.
                    if (File.Exists(targetRenameTo))
                    {
                        File.Delete(targetRenameTo);
                    }
                    // Each step logs its own failure, and the loop carries on. File.Copy without
                    // an overwrite flag fails while the destination still exists, so a failed
                    // rename also blocks the copy and leaves the old file in place.
                    try
                    {
                        File.Move(destFile, targetRenameTo);
                        OzLogger.Log(_logSource, LogLevel.Debug, $"File rename {destFile} - TO: {targetRenameTo}");
                    }
                    catch (Exception ex)
                    {
                        OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                    }
                    try
                    {
                        File.Copy(file, destFile);
                        OzLogger.Log(_logSource, LogLevel.Debug, $"File Copy from {file} - TO: {destFile}");
                    }
                    catch (Exception ex)
                    {
                        OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                    }
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                }
            }
        }

        /// <summary>
        /// The handler is subscribed before Stop is called so that the halt notification reaches
        /// BootLoader_OnStopCompleted. That handler unsubscribes itself and then runs
        /// RestartService once.
        /// </summary>
        protected override void StopApplication()
        {
            BootLoader.OnExecutionHalted += BootLoader_OnStopCompleted;
            BootLoader.Stop("");
        }

        private void BootLoader_OnStopCompleted(object sender, System.EventArgs e)
        {
            BootLoader.OnExecutionHalted -= BootLoader_OnStopCompleted;
            RestartService();
        }

        /// <summary>
        /// Console mode relaunches the executable elevated, passing the restart action and
        /// "/update". User-interface mode asks each running OzekiClient process to close and leaves
        /// the restart to Item_Exited, or restarts at once when no client is running. Any other
        /// mode does nothing.
        /// </summary>
        protected override void RestartService()
        {
            try
            {
                switch (ProgramInit.Instance.Mode)
                {
                    case OzRunMode.ConsoleApp:
                        {
                            string args = "/update";
                            RunElevated(ZenbeNex.Exefile, OzServiceActions.Restart, args);
                        }
                        break;
                    case OzRunMode.UserInterface:
                        {
                            //we should check the number of running ozeki systems
                            Process[] ozProcesses = Process.GetProcessesByName("OzekiClient");
                            if (ozProcesses != null && ozProcesses.Length > 0)
                            {
                                _processCount = ozProcesses.Length;
                                foreach (var p in ozProcesses)
                                {
                                    //we listen to the exit event of the process.
                                    p.EnableRaisingEvents = true;
                                    p.Exited += Item_Exited;
                                    // CloseMainWindow only requests closing; the restart waits for
                                    // the Exited event, not for this call.
                                    p.CloseMainWindow();
                                }
                                break;
                            }
                            //Start the app anyways
                            ProcessStart();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
            }
        }

        /// <summary>
        /// This event arrives when an Ozeki Client instance is stopped
        /// </summary>
        private void Item_Exited(object sender, EventArgs e)
        {
            ((Process)sender).Exited -= Item_Exited;
            ((Process)sender).Close();
            // The call that brings the count to zero runs ProcessStart, which ends this process.
            _processCount--;
            if (_processCount == 0)
            {
                //the last client shut down, so start the app again.
                ProcessStart();
            }
        }

        /// <summary>
        /// Starts a hidden, elevated command prompt that stops the service named by
        /// Labeling.ServiceName. Because of the &amp;&amp;, the start with "/update" runs only if
        /// the stop succeeded. This process then exits with code 0 without waiting. If Start
        /// throws, for example because elevation was refused, Exit is never reached.
        /// </summary>
        private void ProcessStart()
        {
            Process proc = new Process();
            ProcessStartInfo info = new ProcessStartInfo();
            string serviceName = Labeling.ServiceName;

            info.Verb = "runas";
            info.CreateNoWindow = true;
            info.FileName = "cmd.exe";
            info.Arguments = $@"/C net stop {serviceName} && net start {serviceName} /update";
            info.LoadUserProfile = false;
            info.UseShellExecute = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            proc.StartInfo = info;
            proc.Start();
            Environment.Exit(0);
        }

        /// <summary>
        /// A missing file, or one that doesn't load as OzConf_WebServer, throws and is logged. In
        /// that case the service lookup is skipped and _isServiceExists keeps its previous value.
        /// Otherwise the installed services are searched for an exact ServiceName match, and a
        /// controller is created for that service.
        /// </summary>
        protected override void LoadServiceConfig()
        {
            try
            {
                string confFile = Path.Combine(ZenbeNex.DataDir, "Config", "System", "Conf_Webserver config");
                //seek for configs
                if (File.Exists(confFile))
                    _serviceConfig = OzSerialize.Load(confFile, false, null) as OzConf_WebServer;
                if (_serviceConfig == null)
                    throw new FileNotFoundException("The service configuration file was not found. Please be sure that the file exist in Data\\Config directory", "Config_Service settings");
                _isServiceExists = ServiceController.GetServices().Any(s => s.ServiceName == Labeling.ServiceName);
                if (_isServiceExists)
                    //get the actual service info
                    _serviceCtrl = new ServiceController(Labeling.ServiceName);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
            }
        }

        /// <summary>
        /// Returns quietly when the file is missing. The arguments are the text OzA_NiceTypeName
        /// gives for the action, a space and the extra parameters. After a successful start this
        /// process exits; if Start throws, execution simply continues.
        /// </summary>
        private void RunElevated(string fileName, OzServiceActions action, string additionalParams = "")
        {
            if (!File.Exists(fileName)) { return; }

            ProcessStartInfo processInfo = new ProcessStartInfo()
            {
                Verb = "runas",
                UseShellExecute = true,
                FileName = fileName,
                Arguments = OzA_NiceTypeName.Get(action) + " " + additionalParams
            };
            try
            {
                Process.Start(processInfo);
                //restart so return.
                Environment.Exit(0);
            }
            //the user did not gave the authority to set the service in the UAC dialog
            catch (Exception)
            {
            }
        }

        public override void CollectObsoleteFiles()
        {
            string backupDir = Path.Combine(ZenbeNex.DataDir, "Backup");
            ZenbeNex.CreateDirIfNe(backupDir);
            FileInfo assemblyFile = new FileInfo(ZenbeNex.Exefile);
            List<string> obsoleteFiles = ZenbeNex.ListFiles(assemblyFile.DirectoryName, $"*{OBSOLETE}*");
            foreach (var obsoleteFile in obsoleteFiles)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(obsoleteFile);
                    int index = obsoleteFile.IndexOf(OBSOLETE);

                    if (index < 0) { continue; }

                    string version = obsoleteFile.Substring(index);
                    version = version.Replace(OBSOLETE, string.Empty).Replace(fileInfo.Extension, string.Empty);
                    if (string.IsNullOrEmpty(version))
                    {
                        ZenbeNex.DeleteFile(obsoleteFile);
                        continue;
                    }
                    string targetPath = Path.Combine(backupDir, version);
                    ZenbeNex.CreateDirIfNe(targetPath);
                    string targetFile = Path.Combine(targetPath, fileInfo.Name.Replace(OBSOLETE, string.Empty).Replace(version, string.Empty));
                    // An earlier backup with the same name and version is deleted first, because
                    // File.Move won't overwrite a file.
                    if (File.Exists(targetFile))
                    {
                        File.Delete(targetFile);
                    }
                    File.Move(obsoleteFile, targetFile);
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                }
            }
        }

        /// <summary>
        /// Looks the service up only if it isn't known yet. Refresh updates the cached status, and
        /// Start is called only when the service isn't already running. If the service still isn't
        /// installed, nothing happens.
        /// </summary>
        protected override void StartRunningService()
        {
            if (!_isServiceExists)
                LoadServiceConfig();
            if (_isServiceExists)
            {
                _serviceCtrl.Refresh();
                if (_serviceCtrl.Status != ServiceControllerStatus.Running)
                    try
                    {
                        _serviceCtrl.Start();
                    }
                    catch (Exception ex)
                    {
                        OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
                    }
            }
        }

        /// <summary>
        /// Uses the same lazy lookup as StartRunningService. Unless the service is already stopped,
        /// it is stopped and the method waits up to 20 seconds for the Stopped state. A timeout or
        /// any other failure is logged and not rethrown.
        /// </summary>
        protected override void StopRunningService()
        {
            try
            {
                if (!_isServiceExists)
                    LoadServiceConfig();
                _serviceCtrl.Refresh();

                if (!_serviceCtrl.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    _serviceCtrl.Stop();
                    _serviceCtrl.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20));
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(_logSource, ex, "An error occured ");
            }
        }
    }
}
