/*
 * Starts and stops the chat server's web server and keeps an optional SSH tunnel alive for hosted
 * workspaces. StartApp resets tunnel state, subscribes to network events and runs StartChatServer
 * as a background job. That job starts the web server, registers the configured workspace and,
 * when the workspace name ends in .chatproxy.example, creates the tunnel. Tunnel state is tracked
 * as desired versus current. Failures, drops and network loss schedule reconnectTunnel with a
 * growing delay, and start, stop and tunnel creation all lock on this object. For hosted proxies,
 * permission is confirmed by a signed web request at most once a day.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Ozeki 
{
    /// <summary>
    /// Chat server runtime logic
    /// </summary>
    public partial class FenreRaChatServer
    {
        /// <summary>
        /// Public flag that is read without the lock as a fast path and checked again inside the
        /// lock before any change.
        /// </summary>
        public bool IsStarted;

        /// <summary>
        /// Start the chat server
        /// </summary>
        public void StartChatServer()
        {
            //start only once
            if (IsStarted) return;
            // The same lock is used by StopChatServer and startTunnelIfNessessary; C# monitors are
            // reentrant, so the tunnel call below, made while this lock is held, enters its own
            // lock(this) without blocking.
            lock (this)
            {
                if (IsStarted) return;

                startWebServer();
                // Copied after startWebServer has assigned ConfigWebserver, so it reflects the
                // config actually in use.
                OzFeatureMyOzeki.LogHttpRequests = OzSrv_ChatWebserver.Instance.Conf_WebServer.LogHttpRequests;
                IsStarted = true;

                //register the workspace
                if (!string.IsNullOrEmpty(ConfigChatServer.WorkspaceName))
                {
                    // The workspace owner is identified by the MD5 of the account username rather
                    // than by the username itself.
                    string ownerHash = CyneTraStrings.md5(ConfigValmeNia.Username);
                    string createError;
                    OzMyOzekiSetup.CreateConfig_workspace(ConfigChatServer.WorkspaceName, ownerHash, ConfigValmeNia.Fullname, ConfigValmeNia.Username, out createError);
                }

                //start the tunnel for hosted workspaces
                if (!string.IsNullOrEmpty(ConfigChatServer.WorkspaceName) && ConfigChatServer.WorkspaceName.EndsWith(".chatproxy.example"))
                    startTunnelIfNessessary();
            }
        }
      

        void startWebServer()
        {
            OzSrv_ChatWebserver.Instance.Disconnect();

            // The first access to ConfigWebserver may probe and shift the ports, so the logged
            // line shows the same ports that are assigned on the next line.
            OzLogger.Log(OzFeatureMyOzeki.Instance.LogSource, LogLevel.Normal, ConfigWebserver.ToString());
            OzSrv_ChatWebserver.Instance.Conf_WebServer=ConfigWebserver;            
            OzSrv_ChatWebserver.Instance.M.LogSource = OzFeatureMyOzeki.Instance.LogSource;
            OzSrv_ChatWebserver.Instance.Connect();
        }

        #region ssh tunnel stuff
        void initTunnel()
        {
            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "---- Chat server started ----");
            // Initial retry delay; startReconnectTimer adds five seconds for each retry it
            // schedules.
            reconnectIntervalInseconds = 10;            

            // Both states start Disconnected, so reconnectTunnel and the network-established
            // handler do nothing until createTunnel sets desiredTunnelState to Connected.
            desiredTunnelState = OzConnectionState.Disconnected;
            currentTunnelState = OzConnectionState.Disconnected;
        }

        /// <summary>
        /// Stop the chat server
        /// </summary>
        public void StopChatServer()
        {
            //stop only once
            if (this.IsStarted == false) return;
            lock (this)
            {
                //stop only once
                if (this.IsStarted == false) return;

                IsStarted = false;
                OzSrv_ChatWebserver.Instance.Disconnect();

                //stop tunnel
                stopTunnel();
            }
        }

        /// <summary>
        /// overriden
        /// </summary>
        protected override void StartApp()
        {
            //create ssh tunnel
            initTunnel();
            // Subscribed before the background start, so network changes during startup already
            // reach the tunnel handlers.
            startNetworkMonitoring();

            //start webserver
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("FenreRaChatServer/StartApp", StartChatServer);
        }

        /// <summary>
        /// overriden
        /// </summary>
        protected override void StopApp()
        {
            // Unsubscribing first keeps network events from scheduling tunnel work while
            // StopChatServer closes the tunnel.
            stopNetworkMonitoring();
            StopChatServer();
        }
     
        protected override void CreateToolbarButtons()
        {         
        }

        protected override void CreateToolbar()
        {
            AppSitemap.SetToolbar(new OzGPC_ToolbarChatServer(this,null));
        }

        #region ssh tunnel

        /// <summary>
        /// Created on the first createTunnel call and reused afterwards; stopTunnel closes it but
        /// keeps the reference.
        /// </summary>
        OzSSHTunnel _tunnel = null;

        //reconnect to ssh server - this retry should add resilience to the service
        int reconnectIntervalInseconds;
        /// <summary>
        /// desiredTunnelState records whether a tunnel should exist and currentTunnelState whether
        /// it is open; retries act only when the first is Connected and the second is not.
        /// </summary>
        OzConnectionState desiredTunnelState;
        OzConnectionState currentTunnelState;
        /// <summary>
        /// Read outside the lock so that a caller arriving while another thread is creating the
        /// tunnel returns at once instead of waiting to create it again.
        /// </summary>
        bool _tunnelCreationInProgress = false;

        OzLogSource logSourceTunnel;

        /// <summary>
        /// Make sure only one thread at a time goes into tunnel creation
        /// </summary>
        void startTunnelIfNessessary()
        {
            if (_tunnelCreationInProgress) return;
            lock (this)
            {
                if (_tunnelCreationInProgress) return;
                
                _tunnelCreationInProgress = true;
                createTunnel();
                _tunnelCreationInProgress = false;
            }
        }

        /// <summary>
        /// Non-hosted workspaces use the configured ProxyPort. Hosted ones get a port derived from
        /// the Crc16 of the workspace name, raised by 1025 when below 1025: a value of 500 gives
        /// 1525, 1024 gives 2049, and 1025 stays 1025.
        /// </summary>
        uint getProxyPort()
        {
            if (ConfigChatServer.WorkspaceName.EndsWith(".chatproxy.example") == false) return (uint)ConfigChatServer.ProxyPort;

            int port = CyneTraStrings.Crc16(ConfigChatServer.WorkspaceName);
            if (port < 1025) port += 1025;
            return (uint)port;
        }

        void createTunnel()
        {
            string checkResult;
            // A refusal is only logged, and this path schedules no retry.
            bool tunnelAllowed=isTunnelAllowed(out checkResult);
            if (!tunnelAllowed)
            {
                OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Cannot create tunnel. "+checkResult);
                return;
            }

            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Tunnel registered for workspace: " + ConfigChatServer.WorkspaceName);
            // This line prints the configured ProxyPort, while the tunnel below listens on
            // getProxyPort(), which differs for hosted workspaces.
            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Tunnel (" + ConfigChatServer.WorkspaceName + "): " + ConfigChatServer.ProxyHost+":"+ConfigChatServer.ProxyPort+" -> localhost:"+ConfigWebserver.HttpPort);

            try
            {
                if (_tunnel==null)
                _tunnel = new OzSSHTunnel();

                // The remote side listens on the proxy port and forwards to the local HTTP port,
                // not the HTTPS one.
                _tunnel.LocalPortToForwardTo = (uint)ConfigWebserver.HttpPort;
                _tunnel.RemotePortToListenOn = getProxyPort();
                _tunnel.RemoteHost = ConfigChatServer.ProxyHost;                             

                _tunnel.RemoteUser = ConfigChatServer.ProxyUser;

                // For hosted proxies the stored password is AES-encrypted with
                // ZaltaVel.PasswordFromHardwareID and is decrypted here; other hosts use the
                // stored text as given.
                if (isOzekiTunnel(ConfigChatServer.ProxyHost))
                    _tunnel.RemotePassword = OzFeatureEncryption.DecryptAES(ConfigChatServer.ProxyPassword, ZaltaVel.PasswordFromHardwareID);
                else
                    _tunnel.RemotePassword = ConfigChatServer.ProxyPassword;

                // stopTunnel removes this handler before closing, so a deliberate close does not
                // trigger a reconnect.
                _tunnel.OnDisconected += _tunnel_OnDisconected;

                // Set before Open so that, if Open fails or throws, the scheduled reconnectTunnel
                // will act on it.
                desiredTunnelState = OzConnectionState.Connected;

                string ErrorMessage;
                if (_tunnel.Open(out ErrorMessage))
                {
                    OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Tunnel (" + ConfigChatServer.WorkspaceName + "): created successfully.");
                    // Success resets the backoff and cancels any retry that is still pending.
                    reconnectIntervalInseconds = 10;

                    currentTunnelState = OzConnectionState.Connected;
                    stopReconnectTimer();
                }
                else
                {
                    OzLogger.Log(logSourceTunnel, LogLevel.Error, "Tunnel (" + ConfigChatServer.WorkspaceName + "): creation failed: " + ErrorMessage);
                    currentTunnelState = OzConnectionState.Disconnected;
                    startReconnectTimer();
                }
            }
            catch (Exception ex)
            {
                // An exception also schedules a retry; currentTunnelState is left as it was.
                OzLogger.Log(logSourceTunnel, LogLevel.Error, "Tunnel (" + ConfigChatServer.WorkspaceName + ")? creation failed to " + ConfigChatServer.ProxyHost + ":" + ConfigChatServer.ProxyPort + " -> localhost:" + ConfigWebserver.HttpPort + ". " + ex.Message);
                startReconnectTimer();
            }
        }
        
        void stopTunnel()
        {
            if (_tunnel==null)return;
            _tunnel.OnDisconected -= _tunnel_OnDisconected;
            _tunnel.Close();
            // With desiredTunnelState set to Disconnected, a retry that is still scheduled finds
            // nothing to do in reconnectTunnel.
            desiredTunnelState = OzConnectionState.Disconnected;
            currentTunnelState = OzConnectionState.Disconnected;
            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Tunnel connection closed.");
        }
     
        void _tunnel_OnDisconected(object sender, OzEventArgs<string> e)
        {
            // Drops are ignored while the state is already Disconnected, so the network-lost
            // handler and the tunnel's own event for the same loss schedule only one retry.
            if (currentTunnelState == OzConnectionState.Disconnected) return;

            // The delay printed here is the one startReconnectTimer is about to use, because it
            // raises the interval only after scheduling.
            OzLogger.Log(logSourceTunnel, LogLevel.Error, "Tunnel connection lost. Trying to reconnect in "+reconnectIntervalInseconds+" seconds.");
            currentTunnelState = OzConnectionState.Disconnected;
            startReconnectTimer();
        }

        #region connection retry logic

        void startReconnectTimer()
        {
            // The previous entry is unscheduled first, so repeated calls replace the pending retry
            // rather than adding another.
            stopReconnectTimer();

            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Trying to reconnect in " + reconnectIntervalInseconds + " seconds.");
            hbeTunnelReconnect = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("FenreRaChatServer/startReconnectTimer", reconnectTunnel, OzDateTime.Now.AddSeconds(reconnectIntervalInseconds), false);
            // The backoff runs 10, 15, 20 and so on; once the interval reaches 600 it stops
            // growing, so retries settle at ten minutes. Success and network recovery reset it to
            // 10.
            if (reconnectIntervalInseconds < 600)
                reconnectIntervalInseconds = reconnectIntervalInseconds + 5;
        }

        void stopReconnectTimer()
        {   
            if(hbeTunnelReconnect==null)return;
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeTunnelReconnect);          
        }

        OzHeartBeatEntry hbeTunnelReconnect;

        void reconnectTunnel()
        {
            // Runs on a background thread when the timer fires; it gives up if the tunnel was
            // stopped or is already open.
            if (desiredTunnelState != OzConnectionState.Connected)
                return;

            if (currentTunnelState == OzConnectionState.Connected) return;

            startTunnelIfNessessary();
        }
        #endregion
        #endregion

        #region network monitoring
        void startNetworkMonitoring()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost += Instance_OnNetworkConnectionLost;
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += Instance_OnNetworkConnectionEstablished;
        }

        void stopNetworkMonitoring()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionLost -= Instance_OnNetworkConnectionLost;
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= Instance_OnNetworkConnectionEstablished;
        }

        #endregion

        void Instance_OnNetworkConnectionLost(object sender, EventArgs e)
        {
            //close the tunnel
            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Network connection lost.");
            // The log line is written even when no tunnel exists; without a tunnel there is
            // nothing to close or retry.
            if (_tunnel==null)return;

            // The current tunnel is captured in a local so the background job closes this
            // instance.
            OzSSHTunnel tunnelToClose = _tunnel;
            // Marks the tunnel Disconnected and schedules a retry before the close, so the
            // disconnect event raised by closing is ignored by the state check.
            _tunnel_OnDisconected(this, new OzEventArgs<string>("Network connection lost"));

            // Closing runs as a background job, so the network event handler returns without
            // waiting on the tunnel.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("FenreRaChatServer/Instance_OnNetworkConnectionLost", () => { tunnelToClose.Close(); });
        }
        void Instance_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            //try to make a reconnect if needed
            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Network connection established.");

            if (desiredTunnelState != OzConnectionState.Connected)
                return;

            if (currentTunnelState == OzConnectionState.Connected) return;
            OzLogger.Log(logSourceTunnel, LogLevel.Normal, "Scheduling tunnel creation.");

            // Resetting to 10 makes the first retry after recovery come quickly instead of after
            // the grown backoff.
            reconnectIntervalInseconds = 10;
            startReconnectTimer();
        }

        /// <summary>
        /// Enables the tunnel, in case it was disabled
        /// </summary>
        public void EnableTunneling()
        {
            // _lastChecked is left unchanged, so if the last web check was less than a day ago,
            // the next isTunnelAllowed call allows the tunnel without asking the web service.
            _ozekiTunnelDisabled = false;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first check of a hosted tunnel always goes to the
        /// web.
        /// </summary>
        DateTime _lastChecked;
        bool _ozekiTunnelDisabled = false;
        string _ozekiTunnelDisabledMessage;

        /// <summary>
        /// We check if the workspace is allowed to use the hosted workspace service
        /// </summary>
        bool isTunnelAllowed(out string errorMessage)
        {
            // An empty ProxyPassword blocks every tunnel, hosted or not.
            if (string.IsNullOrEmpty(ConfigChatServer.ProxyPassword))
            {
                errorMessage = "Tunnel not configured or workspace not registered.";
                return false;
            }

            //no need to perform checks for other tunnels, go ahead
            if (isOzekiTunnel(ConfigChatServer.ProxyHost) == false)
            {
                errorMessage = "";
                return true;
            }

            //check if ozeki tunnel was disabled
            if (_ozekiTunnelDisabled)
            {
                errorMessage = "Ozeki tunnel is not available. Enable your workspace manually to turn it on. ";
                errorMessage += !string.IsNullOrEmpty(_ozekiTunnelDisabledMessage) ? _ozekiTunnelDisabledMessage : "";
                return false;
            }

            //re-check this user status, if last check was too long ago
            if (_lastChecked.AddDays(1) < OzDateTime.Now)
            {
                bool result = isTunnelAllowed_WebCheck(out errorMessage);

                if (!result)
                {
                    //disable
                    _ozekiTunnelDisabled = true;
                    _ozekiTunnelDisabledMessage = errorMessage;
                }
                else
                {
                    //enable again
                    _ozekiTunnelDisabled = false;
                    _ozekiTunnelDisabledMessage = null;
                }

                // Updated whether the check passed or failed.
                _lastChecked = OzDateTime.Now;
                return result;
            }
            errorMessage = "";
            return true;
        }

        bool isTunnelAllowed_WebCheck(out string errorMessage)
        {
            // Requires a stored account password, then a username, then a successful synchronous
            // login, and finally a signed JSON request that names the workspace.
            if (string.IsNullOrEmpty(ConfigValmeNia.Password))
            {
                errorMessage = "Internet access for chat is not turned on";
                return false;
            }

            //check if myozeki is configured properly
            if (ConfigValmeNia == null || string.IsNullOrEmpty(ConfigValmeNia.Username) || string.IsNullOrEmpty(ConfigValmeNia.Password))
            {
                errorMessage = "The Ozeki Accour for yor chat server is not configured properly";
                return false;
            }

            //check if the login is successful
            OzValmeNia login;
            if (OzValmeNiaManager.Instance.LoginSynchronized(
                  ConfigValmeNia.Username,
                  ConfigValmeNia.Password, out login, out errorMessage) == false)
            {
                errorMessage = "Invalid ValmeNia username or password. Please turn on internet access using your ValmeNia";
                return false;
            }

            // The endpoint is the configured account service URL with query parameters added.
            string url = OzFeatureValmeNia.Instance.Config.Url + "?api=workspace&srv=chatowner";
            Dictionary<string, string> requestFields = new Dictionary<string, string>();
            requestFields.Add("action", "workspaceallowed");
            requestFields.Add("workspacename", ConfigChatServer.WorkspaceName);            

            Dictionary<string, string> replies;
            string rawReply;
            // The request is signed with the logged-in user's ID and RSA keys; a transport failure
            // returns its own errorMessage.
            if (OzJsonApiClient.HttpJSONRequestSigned(url, login.UserID, login.RSAKeys, requestFields, out replies, out rawReply, out errorMessage) == false)
                return false;

            //check status
            if (replies.ContainsKey("status") == false || replies["status"] != "OK")
            {
                // Only a reply whose status is exactly OK passes; a missing or different status is
                // reported as an invalid response.
                errorMessage = "Invalid response status";
                return false;
            }

            //OK
            if (replies["status"] == "OK")
            {
                errorMessage = "";
                return true;
            }

            errorMessage = replies["errormessage"];
            return false;
        }

        bool isOzekiTunnel(string tunnelName)
        {
            // Case-sensitive suffix match, so a host name with different letter case counts as
            // non-hosted.
            if (tunnelName.EndsWith(".chatproxy.example"))
                return true;

            return false;
        }

        #endregion
    }
}
