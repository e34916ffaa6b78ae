/*
 * Wraps an external app assembly as an OzApp. Load records the path, finds a class named "Program"
 * in it and looks up that class's public static entry points by name. StartAppNow runs the app on
 * its own thread: the thread registers this object in the connection manager under its AppName,
 * hands the app a new OzAppCallback through SetInstance and then calls Start. Messages routed to
 * that connection arrive through In and are forwarded to the app's Receive. Kill stops the start
 * thread and the app in a background job, then removes it from desktops and from the connection
 * manager.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Loader;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("AppExe", Plural = "Apps")]
    [DataContract(Name = "OzAppExe", Namespace = "Ozeki")]
    [OzA_ListHeader(CheckBoxVisible = OzVisibility.Hidden, DeleteButtonVisible = OzVisibility.Hidden, AddButtonVisible=OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.Details, Label = "Task manager")]
    public class OzAppExe : OzAppExeBase
    {
        public string AppPath;
        public Type MainClassType;
        
        private Thread startThread;
        private bool startThreadCompleted;

        public MethodInfo Callback;
        public MethodInfo StartMethod;
        public MethodInfo StopMethod;
        public MethodInfo ReceiveMethod;
        public MethodInfo SendMethod;
        public MethodInfo SubscribeMethod;
        public MethodInfo UnsubscribeMethod;


        [OzA_Form("App name", Order = 0, Label = "App Name", GroupBox = "Properties")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("App name")]
        public override string AppName
        {
            get
            {
                // The name is the file name part of AppPath, e.g. "apps/Hello.dll" gives
                // "Hello.dll". It also becomes the connection ID when the app starts.
                return System.IO.Path.GetFileName(AppPath);
            }
        }
        
             
        /// <summary>
        /// Returns false if no Program class is found or if loading throws; both cases are logged
        /// at Info level, and AppPath stays set either way.
        /// </summary>
        public bool Load(string path)
        {
            AppPath = path;
            try
            {
                if (LoadMainAssembly() == false)
                {
                    return false;
                }                    
                OzLogger.Log(M.LogSource, LogLevel.Info, "Loaded. '" + AppPath + "'");                
                return true;
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "This does not look like an Ozeki App. '" + AppPath + "'" + e.Message);
                return false;
            }
        }

        private bool LoadMainAssembly()
        {
            MainClassType = OzReflection.GetClassFromAssembly(AppPath, "Program");
            if (MainClassType == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "This does not look like an Ozeki App. Could not find 'Program' class '" + AppPath + "'. There is no entery point.");
                return false;
            }

            locateMethods();            
            return true;            
        }

        private void locateMethods()
        {
            // Each lookup wants a public static method with exactly that name, and a missing one
            // is left null; Start, Stop and Receive are skipped when null. An overloaded name
            // makes GetMethod throw AmbiguousMatchException, which Load catches and logs.
            Callback = MainClassType.GetMethod("SetInstance", BindingFlags.Static | BindingFlags.Public);
            StartMethod = MainClassType.GetMethod("Start", BindingFlags.Static | BindingFlags.Public);
            StopMethod = MainClassType.GetMethod("Stop", BindingFlags.Static | BindingFlags.Public);
            ReceiveMethod = MainClassType.GetMethod("Receive", BindingFlags.Static | BindingFlags.Public);
            SendMethod = MainClassType.GetMethod("Send", BindingFlags.Static | BindingFlags.Public);
            SubscribeMethod = MainClassType.GetMethod("Subscribe", BindingFlags.Static | BindingFlags.Public);
            UnsubscribeMethod = MainClassType.GetMethod("Unsubscribe", BindingFlags.Static | BindingFlags.Public);
        }


        /// <summary>
        /// Returns true as soon as the thread is launched, not when the app's Start has returned;
        /// failures inside the thread are only logged.
        /// </summary>
        public bool StartAppNow()
        {
            try
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "Starting app... '" + AppPath + "'.");

                if (StartMethod != null)
                {
                    // Reset before the thread starts, so KillStartThread treats this run as still
                    // in progress until Start returns.
                    startThreadCompleted = false;
                    startThread = new Thread(new ThreadStart(startInThread));
                    startThread.Start();                                                            
                    OzLogger.Log(M.LogSource, LogLevel.Info, "Successfully started. '" + AppPath + "'."); 
                    return true;
                }
                OzLogger.Log(M.LogSource, LogLevel.Info, "App not started. The start function does not exist. '" + AppPath + "'.");
                return false;
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "Could not start app '" + AppPath + "'." + e.Message);
                return false;
            }                       
        }

        private void startInThread()
        {
            try
            {
                registerInConnectionManager();
                // SetInstance receives the callback before Start runs, so the callback is already
                // in place while Start executes.
                Callback.Invoke(null, new object[] { new OzAppCallback(this) });
                StartMethod.Invoke(null, null);
                // Set only after Start returns without throwing; a failed start leaves it false.
                startThreadCompleted = true;
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Could not start app '" + AppName + "'. " + e.Message);
            }
        }            
       
        private void registerInConnectionManager()
        {
            // An existing connection with the same ID is removed first, so starting another app
            // with the same file name replaces the earlier registration.
            ID = AppName;
            if(OzConnectionManager.Instance.ContainsKey(ID))
            {
                OzConnectionManager.Instance.Remove(ID, true);
            }
            OzConnectionManager.Instance.Add(this);
        }

        private void removeFromConnectionManager()
        {
            if (OzConnectionManager.Instance.ContainsKey(ID))
            {
                OzConnectionManager.Instance.Remove(ID, true);
            }
        }

        public void Kill()
        {
            // Runs as a background job, so Kill returns at once. The app is stopped before its
            // desktop instances and its connection registration are removed.
            OzFeatureBackground.Instance.Run("OzAppExe/Kill", OzJobClass.CPU_Async, () => 
            {
                KillInBackground();
                RemoveFromDesktops();
                removeFromConnectionManager();
            });            
        }

        /// <summary>
        /// Returns true when Stop ran or does not exist, and false when it threw.
        /// </summary>
        public bool KillInBackground()
        {
            try
            {
                KillStartThread();

                if (StopMethod == null)
                {
                    return true;
                }

                StopMethod.Invoke(null, null);
                return true;
            }            
            catch (ThreadAbortException)
            {
                //nothing to do here
                return false;
            }           
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Application stop returned an exception '" + AppName + "'. " + e.Message);
                return false;
            }
        }

        private void KillStartThread()
        {
            // Nothing to abort when no thread was started or Start already completed.
            if(startThread == null || startThreadCompleted)
            {
                return ;
            }

            // Thread.Abort throws PlatformNotSupportedException on .NET Core and later; there the
            // thread is not joined and the app's Stop method is still invoked.
            try
            {
                startThread.Abort();
                startThread.Join();
            }
            catch (PlatformNotSupportedException)
            {
            }
            startThread = null;
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message;
            // Passes the sender's connection ID, the text and a copy of the tags. The result of
            // Receive is ignored and the task is reported as Done.
            Receive(task.RoutingResult.From.ID, msg.Text, msg.Tags.GetTagsCopy());
            return OzProcResult.Done;
        }

        public bool Receive(string fromConnection, string message, Dictionary<string, string> tags)
        {
            try
            {
                // An app without a Receive method has the message treated as handled.
                if (ReceiveMethod == null)
                {
                    return true;
                }

                ReceiveMethod.Invoke(null, new object[] { fromConnection, message, tags });
                return true;
            }
            catch (ThreadAbortException)
            {
                //nothing to do here
                return false;
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Application receive returned an exception '" + AppName + "'. " + e.Message);
                return false;
            }                       
        }


        [OzA_List("Status")]
        public override OzGPC ConnectLink
        {
            get 
            { 
                // Shows a kill button for this app in the task manager's Status column.
                return new OzGPC_KillButton(this);
            }
        }

        public OzAppExe()
        {
        }

        protected override void SafeDispose()
        {
            Stop();
            base.SafeDispose();
        }
    }
}
