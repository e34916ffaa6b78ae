/*
 * Keeps one process-wide registry of websocket filters and routes each incoming HTTP listener
 * context to the first filter that accepts it. New filters go to the front of the list, so the
 * most recently inserted filter is asked first. Inserting a filter hooks the shared websocket
 * request filter into the web server once. Removing the last filter, or disconnecting, unhooks it
 * and stops filter stacks. ConnectClient starts a filter's stack lazily before handing it the
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Net.Sockets;

namespace Ozeki {
    public class OzP_WebsocketClientDotNet_StateObject {
        /// <summary>
        /// Size in bytes of the receive buffer; each state object allocates one array of this
        /// length in its constructor.
        /// </summary>
        public const int BufferSize = 64000;

        public Socket Socket { get; set; }
        public byte[] Buffer { get; set; }
        public OzPDU Data { get; set; }

        public OzP_WebsocketClientDotNet_StateObject() {
            Buffer = new byte[BufferSize];
        }
    }

    [DataContract(Name="OzConf_P_WebsocketServerDotNet", Namespace="Ozeki")]
    public class OzConf_P_WebsocketServerDotNet : OzConf_P_Server {
        /// <summary>
        /// Shows the flag as a check box in the Logging group on the Logs tab; the override exists
        /// so this configuration can carry its own form attributes.
        /// </summary>
        [OzA_Form("CanLogWebsocketServerComm", Label = "", Type = typeof(OzGPC_CheckBox), LabelPosition=OzA.LabelPosition.Before_middle_right, GroupBox = "Logging", After = "Log websocket level communication", TabPage = "Logs")]
        [DataMember]
        public override bool CanLogCommunication { get; set; }
        

        /// <summary>
        /// Uses "WebsocketServer" as the default protocol name.
        /// </summary>
        public OzConf_P_WebsocketServerDotNet() : base("WebsocketServer") {
        }

        public OzConf_P_WebsocketServerDotNet(string protocolname) : base(protocolname) {
        }

        public OzConf_P_WebsocketServerDotNet(string protocolname, int listenOnPort) : base(protocolname, listenOnPort, true) {
        }
    }

    public class OzWebsocketServerDotnet : OzSrv {
        /// <summary>
        /// Ordered newest first. Insert, remove and stop lock on the list itself, while
        /// ConnectClient reads a snapshot without that lock.
        /// </summary>
        private List<OzWebsocketFilter> _registeredFilters;
        private static readonly object _sync = new object();
        /// <summary>
        /// True while the shared websocket request filter is registered with the web server; it
        /// keeps enabling and disabling idempotent.
        /// </summary>
        private bool IsStarted = false;

        private static OzWebsocketServerDotnet _instance = null;

        /// <summary>
        /// Sets selectedFilter and returns true only when a filter accepts, is running or can be
        /// started, and connects the client. A filter that declines is skipped, but any exception
        /// aborts the whole search with false instead of trying the next filter.
        /// </summary>
        public bool ConnectClient(IOzHttpListenerContext context, out OzWebsocketFilter selectedFilter) {
            selectedFilter = null;
            // Return immediately if there are no registered filters.
            if(_registeredFilters.Count == 0) {
                return false;
            }
            // OK, so let's go thru all registered filters.
            // They notify us if they can try to process the request.
            foreach(OzWebsocketFilter filter in _registeredFilters.ToList()) {
                try {
                    if(!filter.AcceptRequest(context)) {
                        continue;
                    }
                } catch(Exception e) {
                    OzLogger.Log(OzFeatureWebserver.Instance.LogSource, LogLevel.Error, "Cannot accept websocket client " + filter.Name + ". " + e.Message);
                    return false;
                }
                //  It can handle the request. Let's see if it's already started.
                if(!filter.IsStarted) {
                    try {
                        filter.StartStack();
                    } catch(Exception e) {
                        OzLogger.Log(OzFeatureWebserver.Instance.LogSource, LogLevel.Error, "Cannot start websocket filter " + filter.Name + ". " + e.Message);
                        return false;
                    }
                }

                try {
                    filter.SocketServer.ConnectClient(context);
                } catch(Exception e) {
                    OzLogger.Log(OzFeatureWebserver.Instance.LogSource, LogLevel.Error, "Cannot connect websocket client to " + filter.Name + ". " + e.Message);
                    return false;
                }

                selectedFilter = filter;
                return true;
            }
            return false;
        }

        #region registered handlers
        private void constructRegisteredFilters() {
            _registeredFilters = new List<OzWebsocketFilter>();
        }

        public void InsertFilter(OzWebsocketFilter filter) {
            if(filter == null) {
                return;
            }
            // A duplicate insert is ignored; index 0 gives the new filter precedence in
            // ConnectClient.
            lock(_registeredFilters) {
                if(_registeredFilters.Contains(filter)) {
                    return;
                }
                filter.LogSource = LogSource;
                _registeredFilters.Insert(0, filter);

                // Only the first insertion after a disable reaches the web server, because
                // EnableWebsocket returns early while IsStarted is set.
                EnableWebsocket();
            }
        }
        public void RemoveFilter(OzWebsocketFilter filter) {
            if(filter == null) {
                return;
            }
            lock(_registeredFilters) {
                if(filter == null) {
                    return;
                }
                // StopStack still runs even if the filter was not in the list, and the emptiness
                // check below then applies.
                _registeredFilters.Remove(filter);
                try {
                    filter.StopStack();
                } catch(Exception e) {
                    OzLogger.Log(OzFeatureWebserver.Instance.LogSource, LogLevel.Error, "Cannot stop websocket filter " + filter.Name + ". " + e.Message);
                }
                
                // With no filters left, the shared request filter is unhooked so the web server
                // stops offering websocket handling.
                if(_registeredFilters.Count == 0) {
                    disableWebsocket();
                }
            }
        }
        #endregion

        /// <summary>
        /// Stops each registered filter but leaves it in the list. Each failure is logged per
        /// filter so one exception does not prevent stopping the rest.
        /// </summary>
        private void stopRequestFilters() {
            lock(_registeredFilters) {
                foreach(OzWebsocketFilter filter in _registeredFilters) {
                    if(filter == null) {
                        continue;
                    }
                    try {
                        filter.StopStack();
                    } catch(Exception e) {
                        OzLogger.Log(OzFeatureWebserver.Instance.LogSource, LogLevel.Error, "Cannot stop websocket filter " + filter.Name + ". " + e.Message);
                    }
                }
            }
        }
        
        #region private methods
        protected void EnableWebsocket() {
            if(IsStarted) {
                return;
            }
            IsStarted = true;
            OzWebserverGui.Instance.InsertFilter(OzHttpRequestFilterWebsocket.Instance);
        }

        protected override void PerformDisconnect() {
            disableWebsocket();
        }

        private void disableWebsocket() {
            if(!IsStarted) {
                return;
            }
            IsStarted = false;
            OzWebserverGui.Instance.RemoveFilter(OzHttpRequestFilterWebsocket.Instance);
            // Runs after the request filter is unhooked and IsStarted is cleared, so a later
            // insert re-enables cleanly.
            stopRequestFilters();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Double-checked locking on _sync creates the single instance on first access; the private
        /// constructor prevents other instances.
        /// </summary>
        public static OzWebsocketServerDotnet Instance {
            get {
                if(_instance == null) {
                    lock(_sync) {
                        if(_instance == null) {
                            _instance = new OzWebsocketServerDotnet();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region constructors
        private OzWebsocketServerDotnet() {
            constructRegisteredFilters();
        }
        #endregion
    }
}
