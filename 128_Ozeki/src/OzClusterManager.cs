/*
 * Coordinates this node's part in a failover cluster. It decides whether the node runs as master
 * or slave, starts and stops the managed services, owns the shared cluster IP, and exchanges
 * control messages with the other nodes over HTTP. Every start, whether from the boot timer, a
 * manual request, a received configuration or a takeover, goes through safeStart under startLock:
 * it checks preconditions, settles the role from priorities (0 means master), then schedules a
 * delayed master start or stops services as a slave. Once started, network and keep-alive events
 * can trigger promotion, alerts or a restart. IsStarted, scheduledStart and requestRestart are the
 * shared state, and every change of IsStarted raises OnStateChanged.
 */
using Ozeki.Network;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki
{
    /// <summary>
    /// A process-wide singleton reached through Instance. The constructor is not public, so all
    /// callers share one IsStarted flag, one boot timer and one startLock.
    /// </summary>
    public class OzClusterManager
    {
        /// <summary>
        /// A computer is master only when its Priority is exactly 0. When this computer is not
        /// listed, the result is false rather than an exception.
        /// </summary>
        public bool IsMaster
        {
            get
            {
                if (OzClusterComputerManager.Instance.MyComputer == null)
                    return false;
                return (OzClusterComputerManager.Instance.MyComputer.Priority == 0);
            }
        }

        bool _isStarted = false;
        /// <summary>
        /// When the cluster is started on this computer, this value turns to true.
        /// </summary>
        public bool IsStarted
        {
            get { return _isStarted; }
            // The old value is kept so that OnStateChanged fires only on a real transition.
            // Setting true twice in a row raises the event once.
            private set
            {
                bool temp = _isStarted;
                _isStarted = value;
                if (temp != _isStarted)
                    CallOnStateChanged();
            }
        }

        /// <summary>
        /// If the cluster ip address is valid, this function returns true.
        /// </summary>
        public bool IsConfigured
        {
            // Passes false so that polling this property, for example from a UI, does not write
            // error log entries on every read.
            get { return IsClusterIPValid(false); }
        }

        public string MyComputerIPString
        {
            get
            {
                // Falls back to readable placeholder text because the value is embedded directly
                // in the HTTP response strings returned to other nodes.
                string ip = OzFeatureMyComputer.Instance.IPAddress;
                if (!string.IsNullOrEmpty(ip))
                    return ip;
                return "(No IP address set up on this node)";
            }
        }

        public string ClusterIPString
        {
            get
            {
                // Only the first configured cluster IP is used anywhere in this class. The
                // placeholder text is returned when none exists.
                OzClusterIP ip = OzClusterIPManager.Instance.FirstIP();
                if (ip != null)
                    return ip.ToString();
                return "(No IP address set up in the cluster)";
            }
        }

        /// <summary>
        /// Re-read on every access and may be null. StartBootTimer dereferences it only after
        /// IsClusterIPValid has passed.
        /// </summary>
        public OzClusterIP ClusterIP { get { return OzClusterIPManager.Instance.FirstIP(); } }

        /// <summary>
        /// If an ip address is given, which can be parsed, and a valid number of computers are given for the cluster,
        /// function returns true. Otherwise, all conditions are checked but not all are loggeg, and the function returns false.
        /// </summary>
        /// <returns></returns>
        public bool IsClusterIPValid(bool log = true)
        {
            // Three checks run in order, and the first failure returns false: no entries, a null
            // first entry, and an address string that IPAddress.TryParse rejects (for example a
            // host name). The log flag only controls whether the reason is written.
            if (OzClusterIPManager.Instance.Count == 0)
            {
                if(log)
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Please set up the cluster IP address before starting.");
                return false;
            }

            OzClusterIP ip = OzClusterIPManager.Instance.FirstIP();

            if (ip == null)
            {
                if(log)
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Please set up the cluster IP before starting.");
                return false;
            }

            string ipStr = ip.IPAddress;

            IPAddress ipAddr;
            if (!IPAddress.TryParse(ipStr, out ipAddr))
            {
                if(log)
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Cluster IP address is not valid: " + ipStr);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends an e-mail notification to the appropriate computers, depending on the event specified in the Alert configuartion.
        /// </summary>
        /// <param name="serverEvent">The event that happened, which triggered the notification.</param>
        /// <param name="message">The message to send in the e-mail.</param>
        public void SendAlertNotification(OzClusterEvent serverEvent, string message)
        {
            // Collects every configured alert whose Event matches. When none match, the situation
            // is only logged at Debug level and the loop below does nothing.
            List<OzClusterAlert> alertsToNotify = OzClusterAlertManager.Instance.Select().Where(x => x.Event == serverEvent).Query();
            if(alertsToNotify.Count==0)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource,LogLevel.Debug,
                    "No alert jobs are configured for event '"+OzA_NiceTypeName.Get(serverEvent)+"'. Notifications not sent. Message: "+message);
            }

            foreach (OzClusterAlert alert in alertsToNotify)
            {
                // The event text is appended to the alert's own e-mail body just for this send and
                // then put back. This way the stored message does not grow by one line per
                // notification.
                string oldMessage = alert.Email.MessageText;
                alert.Email.MessageText += "\r\n" + message;

                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug,
                    "Sending alert notifications for server event '"+ OzA_NiceTypeName.Get(serverEvent)+"'. To: " +alert.Email.To+" Message: "+message);
                string exception;
                // A failed send is reported through the return value and logged, and the loop
                // continues with the next alert, so one bad recipient does not block the rest.
                if (!alert.SendEmail(out exception))
                    OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Could not send alert notifications for server event '"+ OzA_NiceTypeName.Get(serverEvent)+"'. Message: " + message + ". Reason: " + exception);

                alert.Email.MessageText = oldMessage;
            }
        }

        /// <summary>
        /// Subscribes to events that may cause errors in the cluster configuration
        /// Events: network of the cluster ip address goes down, cluster ip address duplicate, computer online, computer offline
        /// In the event of these errors we enter a "safe startup mode" which means that the cluster node is only started once it is 
        /// certain that no split brain scenario has occured, that is, two working master servers are not running on the same network
        /// </summary>
        private void subscribeForClusterNetworkEvents()
        {
            // Called on every successful start, and safeStop undoes it. Starts and stops must stay
            // paired to keep exactly one handler attached per event. Network availability
            // monitoring is switched on last, after all handlers are in place.
            OzClusterKeepAliveManager.Instance.OnComputerBecameOffline += new EventHandler<OzEventArgs<OzClusterComputer>>(KeepAliveManager_ComputerBecameOffline);
            OzClusterKeepAliveManager.Instance.OnComputerBecameOnline += new EventHandler<OzEventArgs<OzClusterComputer>>(KeepAliveManager_OnComputerBecameOnline);
            OzClusterNetwork.Instance.OnDuplicated += new EventHandler<OzDuplicateIpArgs>(NetworkManagement_IPConflict);
            OzClusterNetwork.Instance.OnNetworkOffline += new EventHandler<EventArgs>(NetworkManagement_NetworkOffline);
            OzClusterNetwork.Instance.OnNetworkOnline += new EventHandler<EventArgs>(NetworkManagement_NetworkOnline);
            OzClusterNetwork.Instance.SubscribeForNetworkAvailabilityChange();
        }

        private void unsubscribeFromNetworkErrors()
        {
            // Reverses the subscription: availability monitoring is switched off before the
            // handlers are detached.
            OzClusterNetwork.Instance.UnsubscribeFromNetworkAvailabilityChange();
            OzClusterNetwork.Instance.OnNetworkOffline -= NetworkManagement_NetworkOffline;
            OzClusterNetwork.Instance.OnNetworkOnline -= NetworkManagement_NetworkOnline;
            OzClusterNetwork.Instance.OnDuplicated -= NetworkManagement_IPConflict;
            OzClusterKeepAliveManager.Instance.OnComputerBecameOnline -= KeepAliveManager_OnComputerBecameOnline;
            OzClusterKeepAliveManager.Instance.OnComputerBecameOffline -= KeepAliveManager_ComputerBecameOffline;
        }

        /// <summary>
        /// Runs when keep-alive reports a peer offline. Before the cluster has started it only
        /// logs. After start, alerts are limited to computers seen online since boot. Every offline
        /// event then gives this node a chance to become master.
        /// </summary>
        private void KeepAliveManager_ComputerBecameOffline(object sender, OzEventArgs<OzClusterComputer> e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "This computer is offline: " + e.Item.IPAddress);

            if (!IsStarted)
                return;

            if (e.Item.hasBeenOnline)
                SendAlertNotification(OzClusterEvent.ServerDown, "Computer offline: " + e.Item.IPAddress);
            else
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, 
                    "Alert notifications are not sent, because this computer hasn't been online since boot: " + e.Item.IPAddress);

            // With startNeeded true, a slave that wins the priority check stops its cluster state
            // and restarts in MasterTakeover mode.
            PromoteToMasterIfConditionsOK(OzClusterComputerManager.Instance.MyComputer, true);
        }

        private void KeepAliveManager_OnComputerBecameOnline(object sender, OzEventArgs<OzClusterComputer> e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "This computer is online: " + e.Item.IPAddress);

            if (!IsStarted)
                return;

            // The first online report after boot only sets hasBeenOnline. Later reports of the
            // same computer raise a ServerUp alert.
            if (e.Item.hasBeenOnline)
                SendAlertNotification(OzClusterEvent.ServerUp, "Computer online: " + e.Item.IPAddress);
            e.Item.hasBeenOnline = true;

            OzClusterComputer myComp = OzClusterComputerManager.Instance.MyComputer;
            if (myComp == null)
                return;
            // Only the master (priority 0) pushes its configuration to a computer that has just
            // come online.
            if (myComp.Priority != 0)
                return;

            OzClusterConfigSynchronizer.Instance.SendConfigToSlave(e.Item);
            // The cluster IP pickup is scheduled 8 seconds later on a background thread instead of
            // being done inline in the keep-alive callback.
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule("OzClusterManager/KeepAliveManager_OnComputerBecameOnline", 
                OzClusterNetwork.Instance.TryToPickupClusterIP, OzDateTime.Now.AddSeconds(8));
        }

        private void NetworkManagement_NetworkOffline(object sender, EventArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "The network went offline.");
            if (!IsStarted)
                return;

            // Keep-alive exchange is stopped while the local network is down.
            // NetworkManagement_NetworkOnline starts it again, and both ignore events before the
            // cluster is started.
            OzClusterKeepAliveManager.Instance.Stop();
        }

        private void NetworkManagement_NetworkOnline(object sender, EventArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "The network is online again.");
            if (!IsStarted)
                return;

            OzClusterKeepAliveManager.Instance.Start();
        }

        /// <summary>
        /// If one IP address is configured twice in the network then this function will be called. 
        /// It means that we have to shutdown the cluster since this node has been set up incorrectly. 
        /// IP addresses should only be used once in a network
        /// </summary>
        private void NetworkManagement_IPConflict(object sender, OzDuplicateIpArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Duplicate IP address conflict detected: " + e.IpAddress + ". Trying to solve the problem...");
            // Any node that is not a started master gives up the cluster IP. A started master
            // instead tells everyone else to drop the IP and force-restarts. Because IsStarted is
            // true, ForceStart sets requestRestart, so safeStart stops and then starts again.
            if (OzClusterComputerManager.Instance.MyComputer == null || OzClusterComputerManager.Instance.MyComputer.CurrentRole != OzClusterNodeRole.Master || !IsStarted)
            {
                OzClusterNetwork.Instance.ReleaseClusterIP();
            }
            else
            {
                //I am the active master, the other computer didn't pick up the cluster ip in time or released it accidentally
                //I should repeat here what I sent in the startup process again
                SendToAllComputers(CLUSTER_MESSAGE_REMOVEIP);
                ForceStart(OzClusterStartMode.NetworkError_DuplicateIP);
            }
        }

        public void ServiceFailure(string failedServiceName)
        {
            if (!IsStarted) // This function will be called when the managed services stops working.
                return;     // In the middle of the startup, the managed services are stopped. It puts an empty string into this parameter,
                            // And apparently this function returns without any side effect. It is in this case, because the startup is in progress.

            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Managed service '"+failedServiceName+"' stopped running, searching for new master...");
            // Services are stopped and switched to manual startup before the IP is released, so
            // this node no longer serves or holds the shared address.
            DormeTorStarterCluster.StopServices();
            DormeTorStarterCluster.SetStartupTypeForManagedServices(DormeTor_StartupType.Manual);

            OzClusterNetwork.Instance.ReleaseClusterIP();
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cluster IP removed, services stopped.");

            // Candidates are online non-masters sorted by ascending priority, so comps[0] is the
            // most preferred. For example, with priorities 2, 1 and 3, the computer with priority
            // 1 is asked to take over.
            List<OzClusterComputer> comps = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online && x.CurrentRole != OzClusterNodeRole.Master).OrderBy(x => x.Priority).Query();

            if (comps.Count > 0)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Promoting new master at: " + comps[0].IPAddress);
                SendToComputer(comps[0], CLUSTER_MESSAGE_PLEASETAKEOVER);
            }
            else
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "No available computers to ask to take master role.");
            }

            // The ServerDown alert is sent whether or not a takeover candidate was found.
            SendAlertNotification(OzClusterEvent.ServerDown, "The managed service '" + failedServiceName + "' has stopped running.");
        }

        #region EVENTS
        /// <summary>
        /// This event is raised when the state of the cluster is changed.
        /// The IsStarted property returns the state of the cluster.
        /// </summary>
        public event EventHandler<EventArgs> OnStateChanged;
        /// <summary>
        /// The event is raised with typeof(OzClusterManager) as the sender, not this instance.
        /// </summary>
        private void CallOnStateChanged()
        {
            OzEventArgsExtension.Raise(OnStateChanged, typeof(OzClusterManager), EventArgs.Empty);
        }

        public event EventHandler<EventArgs> OnStartFailed;
        private void CallOnStartFailed()
        {
            OzEventArgsExtension.Raise(OnStartFailed, typeof(OzClusterManager), EventArgs.Empty);
        }
        #endregion EVENTS

        /// <summary>
        /// Refuses to send when this computer is not listed, when the target is this computer's own
        /// object, or when the target has the same IP and port, which is another entry for this
        /// node. The action goes into the query string under CLUSTER_ACTION and the JSON goes into
        /// the body. Keep-alive messages are left out of both debug log lines.
        /// </summary>
        public bool SendToComputer(OzClusterComputer computer, string action, string serializedJSONContent = "", int timeoutInSec = 0)
        {
            OzClusterComputer myComputer = OzClusterComputerManager.Instance.MyComputer;
            if (myComputer == null)
                return false;

            if (myComputer == computer)
                return false;

            if (computer.IPAddress == myComputer.IPAddress && computer.Port == myComputer.Port)
                return false;

            if (action != CLUSTER_MESSAGE_KEEPALIVE)
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Sendig message '" + action + "' to: " + computer.IPAddress);

            OzPostData data = new OzPostData(computer.IPAddress, computer.Port, serializedJSONContent);

            NameValueCollection queryString = new NameValueCollection();
            queryString.Add(CLUSTER_ACTION, action);

            string ex;
            // The timeout value, 0 by default, is passed unchanged to the HTTP client. A false
            // result comes back with the error text in ex.
            if(OzClusterHttpClient.Post(computer, data, queryString, out ex, timeoutInSec))
                return true;

            if (action != CLUSTER_MESSAGE_KEEPALIVE)
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Message '" + action + "' send failed for: " + computer.IPAddress + ". " + ex);
            return false;
        }

        /// <summary>
        /// Send a message to all other computers in the OzeKI GoCluster network.
        /// </summary>
        /// <param name="action">The message action.</param>
        public void SendToAllComputers(string action, string serialzedJSonContent = "")
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Sending message to all computers in the cluster.");

            // Nothing is sent when GetPersistentDataToSend returns null.
            if (OzClusterConfigSynchronizer.Instance.GetPersistentDataToSend() == null)
                return;

            // The sends run as a background CPU job, so this method returns before any peer has
            // received the message. The individual SendToComputer results are not collected.
            OzFeatureBackground.Instance.Run("OzClusterManager/SendToAllComputers", OzJobClass.CPU_Async, delegate
            {
                // Recipients are chosen when the job runs: online computers whose ID differs from
                // this computer's.
                List<OzClusterComputer> comps = OzClusterComputerManager.Instance.Select().Where(x =>
                    x.State == OzComputerState.Online &&
                x.ID != OzClusterComputerManager.Instance.MyComputer.ID).Query();

                foreach(OzClusterComputer comp in comps)
                {
                    SendToComputer(comp, action, serialzedJSonContent);
                }
            });
        }

        /// <summary>
        /// Returns false only when the request carries no action parameter, so the caller can treat
        /// it as something other than a cluster request. Any unrecognised action, including
        /// "config", falls through to processClusterData, which reads the JSON body.
        /// </summary>
        public bool HandleRequest(OzHttpRequestEventArgs e, out string response)
        {
            // The query string is flattened to a dictionary using the request's own content
            // encoding before the action is looked up.
            Dictionary<string, string> simpleQuery = CyneTraStrings.SimplifyNameValueCollection(e.Request.QueryString, e.Request.ContentEncoding);
            response = "";
            string action;
            if (simpleQuery.TryGetValue(CLUSTER_ACTION, out action))
            {
                switch (action)
                {
                    case CLUSTER_MESSAGE_SYNC_DELETE:
                    case CLUSTER_MESSAGE_SYNC_RENAME:
                    case CLUSTER_MESSAGE_SYNC_FILE:
                        OzClusterConfigSynchronizer.Instance.SaveReceivedFolderOrFile(simpleQuery, e);
                        return true;
                    case CLUSTER_MESSAGE_KEEPALIVE:
                        return true;
                    case CLUSTER_MESSAGE_SHUTDOWN:
                        response = Shutdown(e);
                        return true;
                    case CLUSTER_MESSAGE_PLEASETAKEOVER:
                        response = PleaseTakeOver(e);
                        return true;
                    case CLUSTER_MESSAGE_REMOVEIP:
                        response = RemoveIP(e);
                        return true;
                    default:
                        response = processClusterData(e);
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shutdown, PleaseTakeOver and RemoveIP all queue their real work on a Net_Async
        /// background job and return text at once. The remote caller's HTTP request therefore
        /// completes before the action runs.
        /// </summary>
        private string Shutdown(OzHttpRequestEventArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Shutdown requested from " + e.Request.RemoteEndPoint.ToString());
            OzFeatureBackground.Instance.Run("OzClusterManager/Shutdown", OzJobClass.Net_Async, delegate
            {
                StopClusterOnLocalComputer();
            });
            return MyComputerIPString + " says: Cluster stop request accepted ";
        }

        private string PleaseTakeOver(OzHttpRequestEventArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "'Please takeover' request from " + e.Request.RemoteEndPoint.ToString());
            OzFeatureBackground.Instance.Run("OzClusterManager/PleaseTakeOver", OzJobClass.Net_Async, delegate
            {
                // startNeeded is true because this node is running as a slave and must restart its
                // cluster state as master.
                PromoteToMaster(OzClusterComputerManager.Instance.MyComputer, true);
            });
            return MyComputerIPString + " says: I am taking over master role.";
        }

        private string RemoveIP(OzHttpRequestEventArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Request received to remove cluster ip (" + ClusterIPString + "). Request came from " + e.Request.RemoteEndPoint.ToString());
            OzFeatureBackground.Instance.Run("OzClusterManager/RemoveIP", OzJobClass.Net_Async, delegate
            {
                OzClusterNetwork.Instance.ReleaseClusterIP();
            });
            return MyComputerIPString + " says: I will release the cluster IP if I am the owner.";
        }

        /// <summary>
        /// Returned whenever the body does not deserialize to OzClusterData, so probing the
        /// endpoint only yields this text.
        /// </summary>
        private const string defaultResponse = "Ozeki cluster service.";

        private string processClusterData(OzHttpRequestEventArgs e)
        {
            OzClusterData config = null;
            // The body is always read as UTF-8. Any exception during reading or deserializing is
            // swallowed, and config stays null.
            using (var bodyReader = new System.IO.StreamReader(e.Request.InputStream, Encoding.UTF8))
            {
                try
                {
                    string body = bodyReader.ReadToEnd();
                    object obj = OzSerialize.DeserializeJsonEnv(body);
                    config = obj as OzClusterData;
                }
                catch { }
            }

            if (config == null)
                return defaultResponse;

            string response = "";
            // Only the config message is acted on. Any other OzClusterData message gets an empty
            // response.
            if (config.Message == CLUSTER_MESSAGE_CONFIG)
            {
                // The sender address is captured here and passed as a plain string into the
                // background job.
                string senderIP = e.Request.RemoteEndPoint.Address.ToString();

                response = OzClusterComputerManager.Instance.MyComputer.IPAddress + " says: Thank your for the config. I am taking my role accordingly.";

                //The configuration will be processed in the background, the response will be sent to the caller as soon as this function returns.
                //Maybe the config message is huge and the calling computer gets timeout. To be sure, it won't happen the processing is done
                //in a separate thread.
                OzFeatureBackground.Instance.Run("OzClusterManager/ProcessClusterData", OzJobClass.Net_Async, delegate
                {
                    Config(config, senderIP);
                });
            }

            return response;
        }

        /// <summary>
        /// The order matters. The IP is released first, then the boot timer is stopped so it cannot
        /// start the node independently, then the configuration is applied and the sender and this
        /// node are marked online. Finally ForceStart restarts the node if it is running and
        /// cancels any pending delayed master start.
        /// </summary>
        private string Config(OzClusterData config, string callerIP)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cluster configuration received from " + callerIP);
            OzClusterNetwork.Instance.ReleaseClusterIP();

            OzClusterMessage clusterConfig = config as OzClusterMessage;
            // When the data is not an OzClusterMessage, the method returns after the IP has
            // already been released, and no start follows.
            if (clusterConfig == null)
                return "";

            string response = "";

            StopBootTimer("configuration management system");
            
            OzClusterConfigSynchronizer.Instance.SetConfigs(clusterConfig);

            setSenderComputerOnline(callerIP);
            setMyComputerOnline();
            
            ForceStart(OzClusterStartMode.ConfigReceived);
            return response;
        }

        private void setSenderComputerOnline(string senderIP)
        {
            // The sender is matched by its IP address string. An unknown sender ends the method
            // without touching any other computer.
            List<OzClusterComputer> comps = OzClusterComputerManager.Instance.Select().Where(x => x.IPAddress.ToString() == senderIP).Query();
            if (comps.Count == 0)
                return;
            comps[0].State = OzComputerState.Online;
            comps[0].hasBeenOnline = true;

            //All computers which are online now has been online when the clients connected
            List<OzClusterComputer> onlineComps = OzClusterComputerManager.Instance.Select().Query();
            foreach (OzClusterComputer comp in onlineComps)
                if (comp.State == OzComputerState.Online)
                    comp.hasBeenOnline = true;
        }

        private void setMyComputerOnline()
        {
            OzClusterComputer myComp = OzClusterComputerManager.Instance.MyComputer;
            if (myComp == null)
                return;
            myComp.State = OzComputerState.Online;
        }
        
        /// <summary>
        /// Promotes only when this node is not already master and either no computer is online or
        /// this node's priority equals the lowest priority among online computers. For example,
        /// with online priorities 1 and 3, the node at 1 is promoted and the node at 3 is not. This
        /// node counts among the online computers when its own state is Online.
        /// </summary>
        private void PromoteToMasterIfConditionsOK(OzClusterComputer myComputer, bool startNeeded)
        {
            if (myComputer == null)
                return;

            if (myComputer.Priority == 0)   //already master
                return;

            OzQuery<OzClusterComputer> onlineComps = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online);
            if (onlineComps.Length == 0)
            {
                PromoteToMaster(myComputer, startNeeded);
                return;
            }

            if (onlineComps.Min(x=>x.Priority) == (OzClusterComputerManager.Instance.MyComputer.Priority))
            {
                PromoteToMaster(myComputer, startNeeded);
            }
        }

        /// <param name="startNeeded"> Indicates whether the services need to be stopped and started again.
        /// If I already stopped and took the master role then I shall need to restart but if I am the master, 
        /// and promoted to master, the services must not be interrupted.</param>
        public void PromoteToMaster(OzClusterComputer myComputer, bool startNeeded)
        {
            if (myComputer == null)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cannot take over master role. My computer does not have any IP address!");
                return;
            }

            if (myComputer.Priority == 0)
                return;

            lock (startLock)
            lock (myComputer)
            {
                if (myComputer.Priority == 0)   //already master
                    return;

                string msg = "Taking over master role. The new master is: " + myComputer.IPAddress;

                // Shutdown is sent to every online computer (SendToComputer skips this node). The
                // local stop happens only when a restart follows. The removeip broadcast is then
                // queued asynchronously.
                StopClusterOnAllRemoteComputers();
                if (startNeeded)
                    StopClusterOnLocalComputer();

                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, msg);
                SendToAllComputers(CLUSTER_MESSAGE_REMOVEIP);

                // Priority 0 is set and persisted before Start, so the new priority is in place
                // when safeStart settles the role.
                myComputer.Priority = 0;
                OzClusterComputerManager.Instance.UpdateItem(myComputer);

                if (startNeeded)
                    Start(OzClusterStartMode.MasterTakeover);
            }
        }

        /// <summary>
        /// Null until StartBootTimer first runs, and replaced by a new timer on every call.
        /// </summary>
        private Timer _bootTimer = null;

        /// <summary>
        /// The delay is clamped to 60–600 seconds, then converted to milliseconds. For example, a
        /// configured 30 becomes 60, giving an interval of 60000. When the cluster IP is invalid,
        /// the new timer is never started. Any exception is logged at Debug level and no countdown
        /// runs.
        /// </summary>
        public void StartBootTimer()
        {
            try
            {
                _bootTimer = new Timer();
                if (!IsClusterIPValid())
                    return;

                validateBootTimeConfig();

                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cluster will start automatically in " + ClusterIP.BootDelay.BootTime + " seconds at " + OzDateTime.Now.AddSeconds(ClusterIP.BootDelay.BootTime) + ". You may configure the boot delay in the Configuration menu.");
                _bootTimer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                _bootTimer.Interval = ClusterIP.BootDelay.BootTime * 1000;
                _bootTimer.Start();
            }
            catch (Exception)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Error during boot time initialize.");
            }
        }

        private void validateBootTimeConfig()
        {
            // The clamped value is written back into the cluster IP's BootDelay, so the corrected
            // value stays in the configuration object.
            if (ClusterIP.BootDelay.BootTime < 60)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Boot delay was set for less then 60 seconds. This is too low. 60 seconds will be used as boot delay. This delay is needed to reliably discover other cluster nodes on the network.");
                ClusterIP.BootDelay.BootTime = 60;
            }
            if (ClusterIP.BootDelay.BootTime > 600)//10*60
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Boot delay was set for more then 10 minutes. This is too long. 10 minutes will be used as boot delay.");
                ClusterIP.BootDelay.BootTime = 600;
            }
        }

        /// <summary>
        /// The handler detaches itself and stops the timer so the start happens once.
        /// System.Timers.Timer repeats by default. Removal works with a new delegate instance
        /// because delegate equality compares target and method.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Boot timer triggered. Starting cluster.");
            _bootTimer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
            _bootTimer.Stop();
            Start(OzClusterStartMode.BootTimerTriggered);
        }

        /// <summary>
        /// Stops the countdown of the boot timer.
        /// </summary>
        public void StopBootTimer(string source)
        {
            // Does nothing when no timer has been created. It logs only when the timer was still
            // counting down. It is called from every start, stop and config path, so any of them
            // cancels the automatic boot start.
            if (_bootTimer == null)
                return;
            if (_bootTimer.Enabled)
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Boot timer killed by " + source);

            _bootTimer.Elapsed -= new ElapsedEventHandler(_timer_Elapsed);
            _bootTimer.Stop();
        }

        /// <summary>
        /// Starts the OzeKI Cluster service on the current computer.
        /// </summary>
        private object startLock = new object();
        /// <summary>
        /// A plain start. When the cluster is already started, CanStart rejects it and
        /// OnStartFailed is raised.
        /// </summary>
        public void Start(OzClusterStartMode startMode)
        {
            lock (startLock)
            {
                safeStart(startMode);
            }
        }
        /// <summary>
        /// Unlike Start, a running cluster is marked for restart, and a pending delayed master
        /// start is cancelled before safeStart runs again.
        /// </summary>
        public void ForceStart(OzClusterStartMode startMode)
        {
            lock (startLock)
            {
                if (IsStarted)
                    requestRestart = true;
                if (scheduledStart != null)
                    OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(scheduledStart);
                safeStart(startMode);
            }
        }
        /// <summary>
        /// Always runs under startLock. It stops the boot timer and starts keep-alive first, even
        /// if the later checks fail.
        /// </summary>
        private void safeStart(OzClusterStartMode startMode)
        {
            StopBootTimer("cluster startup request.");

            OzClusterKeepAliveManager.Instance.Start();

            // When a restart was requested, the stop happens before CanStart, so
            // IsStartupInProgress sees IsStarted false and lets the new start proceed. The flag is
            // cleared either way.
            if (requestRestart)
                safeStop();
            requestRestart = false;

            OzClusterComputer myComputer;
            if (!CanStart(startMode, out myComputer))
            {
                // Listeners are told about a failed start. CanStart has already logged the
                // specific reason.
                CallOnStartFailed();
                return;
            }

            string logMessage = getStartLogMessage(startMode);

            // The role may change here, so the branch below reads CurrentRole only after this
            // call.
            takeMasterRoleIfAppropriate(myComputer, startMode);

            if (myComputer.CurrentRole == OzClusterNodeRole.Master)
                startRequestedAsMaster(myComputer, logMessage);
            else
                startRequestedAsSlave(myComputer, logMessage);
        }

        /// <summary>
        /// IsStarted stays false here and becomes true only when the delayed job runs. The schedule
        /// entry is kept in scheduledStart so ForceStart can cancel it.
        /// </summary>
        private void startRequestedAsMaster(OzClusterComputer myComputer, string requestSource)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Starting cluster. My role is 'Master'. (" + requestSource + ")");

            OzClusterNetwork.Instance.ReleaseClusterIP();
            makeMeMasterDemoteOthers(myComputer);
            // Returns the slaves that received configuration, so the delayed start can resend to
            // everyone.
            List<OzClusterComputer> notifiedSlaves = OzClusterConfigSynchronizer.Instance.SendConfigsAndSynchronizedFilesToSlaves();

            scheduledStart = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzClusterManager/startRequestedAsMaster", 
                delegate { startAsMasterIn5Seconds(myComputer, notifiedSlaves); }, OzDateTime.Now.AddSeconds(5));
        }

        /// <summary>
        /// This function waits 5 seconds before actially starting the services. By this time slaves already started their
        /// services, they either determined that
        ///     - someone else has the IP now, therefore they shut down again, or
        ///     - they have the IP but they are misconfigured, so they tried to start but failed
        /// </summary>
        /// <param name="myComputer">This computer</param>
        /// <param name="notifiedSlaves">The slaves which we already sent messages to</param>
        OzHeartBeatEntry scheduledStart = null;
        /// <summary>
        /// Runs under startLock. A null scheduledStart means the start was cancelled or already
        /// done, so nothing happens. The order is: mark this computer online, add the cluster IP,
        /// start services and set them to automatic startup, subscribe to events, then set
        /// IsStarted, which raises OnStateChanged.
        /// </summary>
        private void startAsMasterIn5Seconds(OzClusterComputer myComputer, List<OzClusterComputer> notifiedSlaves)
        {
            lock(startLock)
            {
                if (scheduledStart == null)
                    return;

                scheduledStart = null;

                myComputer.State = OzComputerState.Online;
                OzClusterNetwork.Instance.AddClusterIP();
                DormeTorStarterCluster.StartServices();
                DormeTorStarterCluster.SetStartupTypeForManagedServices(DormeTor_StartupType.Automatic);
                executePostStartProcedures();
                IsStarted = true;

                //Should send again, because if there was a new computer started right before me then it would not get the cluster IP
                OzClusterConfigSynchronizer.Instance.SendConfigsAndSynchronizedFilesToSlaves(notifiedSlaves);
            }
        }

        /// <summary>
        /// Makes this computer the master (priority 0) and demotes all other computers.
        /// </summary>
        /// <param name="myMasterComputer"></param>
        private void makeMeMasterDemoteOthers(OzClusterComputer myMasterComputer)
        {
            myMasterComputer.Priority = 0;
            OzClusterComputerManager.Instance.UpdateItem(myMasterComputer);

            List<OzClusterComputer> knownComputers = OzClusterComputerManager.Instance.Select().Where(comp => comp.ID != myMasterComputer.ID).Query();
            if (knownComputers.Count == 0)
                return;

            // The upper bound is the count taken before the loop, because knownComputers shrinks
            // by one each pass.
            for (int currentPriority = knownComputers.Count, i = 1; i <= currentPriority; i++)
            {
                OzClusterComputer comp = getComputerWithLowestPriority(knownComputers);
                if (comp.Priority != i)
                {
                    comp.Priority = i;
                    OzClusterComputerManager.Instance.UpdateItem(comp);
                }
                knownComputers.Remove(comp);
            }
        }

        /// <summary>
        /// Returns the computer which has the lowest priority in the list.
        /// </summary>
        OzClusterComputer getComputerWithLowestPriority(List<OzClusterComputer> knownComputers)
        {
            // Expects a non-empty list. On ties the earlier entry wins, since the comparison is
            // strictly less-than.
            OzClusterComputer computerWithLowestPriority = knownComputers[0];
            for (int i = 1; i < knownComputers.Count; i++)
            {
                if (knownComputers[i].Priority < computerWithLowestPriority.Priority)
                    computerWithLowestPriority = knownComputers[i];
            }

            return computerWithLowestPriority;
        }

        private void takeMasterRoleIfAppropriate(OzClusterComputer myComputer, OzClusterStartMode startMode)
        {
            // A takeover sets priority 0 in memory only; PromoteToMaster has already persisted it.
            if (startMode == OzClusterStartMode.MasterTakeover)
            {
                myComputer.Priority = 0;
                return;
            }

            if (myComputer.Priority == 0)
                return;

            List<OzClusterComputer> knownComputers = OzClusterComputerManager.Instance.Select().Query();
            if (knownComputers.Count == 0)
                return;

            // Looks at all known computers, including offline ones. This node becomes master when
            // no computer has priority 0 and its own priority is the lowest. For example, with
            // priorities 1 and 2 and this node at 1, it becomes master. If any computer is at 0,
            // nothing changes.
            OzClusterComputer computerWithLowestPriority = getComputerWithLowestPriority(knownComputers);
            if (computerWithLowestPriority.Priority > 0 && myComputer.Priority == computerWithLowestPriority.Priority)
            {
                //I am the computer with the lowest priority in the list, or there is no other computer in the list in bootmode
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "No master found. Taking master role!");
                myComputer.Priority = 0;
            }

            // On a boot-timer start, the check is repeated against online computers only, without
            // a restart, since the start is already under way.
            if (startMode == OzClusterStartMode.BootTimerTriggered)
                PromoteToMasterIfConditionsOK(myComputer, false);
        }

        /// <summary>
        /// Slaves release the IP and keep services stopped with manual startup. IsStarted is set
        /// immediately, unlike the delayed master path.
        /// </summary>
        private void startRequestedAsSlave(OzClusterComputer myComputer, string requestSource)
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Starting cluster. My role is '" + OzA_NiceTypeName.Get(myComputer.CurrentRole) + "'. (" + requestSource + ")");

            OzClusterNetwork.Instance.ReleaseClusterIP();
            DormeTorStarterCluster.StopServices();
            DormeTorStarterCluster.SetStartupTypeForManagedServices(DormeTor_StartupType.Manual);
            executePostStartProcedures();
            IsStarted = true;
        }

        private void executePostStartProcedures()
        {
            subscribeForClusterNetworkEvents();
        }

        /// <summary>
        /// Only used as log text. Start modes not listed yield an empty string.
        /// </summary>
        private string getStartLogMessage(OzClusterStartMode startMode)
        {
            string logMessage = "";
            switch (startMode)
            {
                case OzClusterStartMode.Manual:
                    logMessage = "Manual request on GUI (Graphical User Interface)";
                    break;
                case OzClusterStartMode.BootTimerTriggered:
                    logMessage = "Automatic startup requested by boot delay timer";
                    break;
                case OzClusterStartMode.ConfigReceived:
                    logMessage = "Automatic startup requested by remote master";
                    break;
                case OzClusterStartMode.MasterTakeover:
                    logMessage = "Automatic startup requested due to master takeover";
                    break;
                case OzClusterStartMode.NetworkError_DuplicateIP:
                    logMessage = "Restart will take place because of duplicate IP";
                    break;
            }
            return logMessage;
        }

        /// <summary>
        /// The checks run in order, and the first failure returns false, each logging its own
        /// reason. myComputer is filled only by the last check, so it stays null after any earlier
        /// failure.
        /// </summary>
        private bool CanStart(OzClusterStartMode startMode, out OzClusterComputer myComputer)
        {
            myComputer = null;

            if (IsStartupInProgress(startMode))
                return false;

            if (!IsNetworkingPossible())
                return false;

            if (!IsClusterIPValid())
                return false;

            // The count must exceed 1, meaning this node plus at least one other. A list
            // containing a single computer stops the start.
            if (!myComputerListEmpty())
                return false;

            if (!myNetworkAvailable())
                return false;

            if (!myComputerPresent(out myComputer))
                return false;

            return true;
        }

        private bool IsStartupInProgress(OzClusterStartMode startMode)
        {
            if (IsStarted)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Startup request ignored, because the cluster is already started. (" + OzA_NiceTypeName.Get(startMode) + ")");
                return true;
            }
            return false;
        }

        private bool IsNetworkingPossible()
        {
            if (OzClusterNetwork.Instance.IsNetworkingPossible)
                return true;

            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Cluster networking is not possible. Please connect your computer to your LAN!");
            return false;
        }

        /// <summary>
        /// Validates whether any computer is entered in the Computers section. If no computer is entered, returns false.
        /// </summary>
        /// <returns>True, if at least 1 computer is entered in the Computers section.</returns>
        private bool myComputerListEmpty()
        {
            if (OzClusterComputerManager.Instance.Count <= 1)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Please set up at least 1 more computer before starting.");
                return false;
            }
            return true;
        }

        private bool myNetworkAvailable()
        {
            if (OzNetworkInterfaceManager.IsNetworkAvailable())
                return true;

            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Network is not available.");
            return false;
        }

        /// <summary>
        /// Checks, whether the current computer can be found in the list of computers, and if it can be found,
        /// current computer fetched as it's object. If it is not found, error message gets displayed.
        /// </summary>
        private bool myComputerPresent(out OzClusterComputer myComputer)
        {
            myComputer = OzClusterComputerManager.Instance.MyComputer;
            if (myComputer == null)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Error, "Cannot start cluster, this computer is not listed in the Computers section");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The cluster IP is released even when the cluster was never started, then the local stop
        /// runs.
        /// </summary>
        public void ProgramStop()
        {
            OzClusterNetwork.Instance.ReleaseClusterIP();
            StopClusterOnLocalComputer();
        }

        public void StopClusterOnAllComputers()
        {
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Requesting cluster stop on all computers.");
            StopClusterOnAllRemoteComputers();
            StopClusterOnLocalComputer();
        }

        /// <summary>
        /// Sends shutdown one computer at a time and waits for each HTTP call. The results are
        /// ignored.
        /// </summary>
        private void StopClusterOnAllRemoteComputers()
        {
            List<OzClusterComputer> comps = OzClusterComputerManager.Instance.Select().Where(x => x.State == OzComputerState.Online).Query();
            foreach (OzClusterComputer comp in comps)
            {
                SendToComputer(comp, CLUSTER_MESSAGE_SHUTDOWN);
            }
        }

        /// <summary>
        /// The boot timer is stopped unconditionally. IsStarted is checked before and again inside
        /// startLock, so a concurrent stop or start is not repeated.
        /// </summary>
        public void StopClusterOnLocalComputer()
        {
            StopBootTimer("cluster shutdown management system");

            if (!IsStarted)
                return;

            lock (startLock)
            {
                if (!IsStarted)
                    return;
                
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "Cluster service shutdown on local computer...");
                safeStop();
            }
        }

        /// <summary>
        /// Set by ForceStart and consumed by the next safeStart, which always clears it.
        /// </summary>
        bool requestRestart = false;
        /// <summary>
        /// Only clears IsStarted and detaches event handlers. Services and the cluster IP are left
        /// as they are, and callers handle those separately.
        /// </summary>
        private void safeStop()
        {
            IsStarted = false;
            unsubscribeFromNetworkErrors();
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Debug, "The cluster service on the local computer is stopped.");
        }

        /// <summary>
        /// Values sent in the query string under CLUSTER_ACTION. Both ends must use identical
        /// strings because HandleRequest matches them exactly.
        /// </summary>
        public const string CLUSTER_ACTION = "action";
        public const string CLUSTER_MESSAGE_SHUTDOWN = "shutdown";
        public const string CLUSTER_MESSAGE_REMOVEIP = "removeip";
        public const string CLUSTER_MESSAGE_KEEPALIVE = "keepalive";
        public const string CLUSTER_MESSAGE_CONFIG = "config";
        public const string CLUSTER_MESSAGE_PLEASETAKEOVER = "pleasetakeover";

        /// <summary>
        /// The sync actions are routed to the configuration synchronizer.
        /// </summary>
        public const string CLUSTER_MESSAGE_SYNC_DELETE = "delete";
        public const string CLUSTER_MESSAGE_SYNC_RENAME = "rename";
        public const string CLUSTER_MESSAGE_SYNC_FILE = "file";
        public const string CLUSTER_MESSAGE_SYNC_PATH = "path";
        public const string CLUSTER_MESSAGE_SYNC_OLD_PATH = "oldpath";


        #region SINGLETON

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet.
        /// </summary>
        public static OzClusterManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzClusterManager();
                    }
                }

                return _instance;
            }
        }

        private static readonly object _sync = new object();
        private static OzClusterManager _instance = null;

        #endregion

        /// <summary>
        /// IsStarted goes through its setter, but _isStarted is already false, so no OnStateChanged
        /// event is raised during construction.
        /// </summary>
        OzClusterManager()
        {
            scheduledStart = null;
            requestRestart = false;
            IsStarted = false;
        }
    }
}
