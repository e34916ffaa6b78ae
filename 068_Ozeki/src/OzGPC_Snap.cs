using FenreRa.FileManager;
using Ozeki.Libs.Rtf.Diagram.Node;
using Ozeki.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Snap_Model), "Snap")]
    public class OzGPC_Snap : OzGPC
    {
        public const string SNAP_BLOCK = "SnapBlock";

        Dictionary<string, OzHttpSession> _sessions;
        List<string> _connectionIDList;
        string _snapFilePath;
        List<string> _databaseConnectionIDList;
        List<string> _gamepadConnectionIDList;
        string _gamepadConnectionStateList;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> MyList = base.HeadElements();
            MyList.Add(new OzHtmlHead_Script("morphic.js"));
            MyList.Add(new OzHtmlHead_Script("widgets.js"));
            MyList.Add(new OzHtmlHead_Script("blocks.js"));
            MyList.Add(new OzHtmlHead_Script("threads.js"));
            MyList.Add(new OzHtmlHead_Script("objects.js"));
            MyList.Add(new OzHtmlHead_Script("gui.js"));
            MyList.Add(new OzHtmlHead_Script("paint.js"));
            MyList.Add(new OzHtmlHead_Script("lists.js"));
            MyList.Add(new OzHtmlHead_Script("byob.js"));
            MyList.Add(new OzHtmlHead_Script("tables.js"));
            MyList.Add(new OzHtmlHead_Script("symbols.js"));
            MyList.Add(new OzHtmlHead_Script("xml.js"));
            MyList.Add(new OzHtmlHead_Script("store.js"));
            MyList.Add(new OzHtmlHead_Script("locale.js"));
            MyList.Add(new OzHtmlHead_Script("cloud.js"));
            MyList.Add(new OzHtmlHead_Script("sha512.js"));
            MyList.Add(new OzHtmlHead_Script("FileSaver.min.js"));
            MyList.Add(new OzHtmlHead_Script("ozSnap.js"));
            AddExtensions(MyList);

            return MyList;
        }

        void AddExtensions(List<OzHtmlHead> heads)
        {
            List<string> extensionList = OzFeature_All_SnapExtensions.Instance.GetExtensionJSList();
            if (extensionList == null) return;

            foreach (string extension in extensionList)
            {
                if (string.IsNullOrEmpty(extension)) continue;
                if (!extension.EndsWith(".js")) continue;
                heads.Add(new OzHtmlHead_Script(extension));
            }
        }
        public OzGPC_Snap()
        {
            _sessions = new Dictionary<string, OzHttpSession>();
            _connectionIDList = new List<string>();
            _gamepadConnectionIDList = new List<string>();
            _databaseConnectionIDList = new List<string>();
#if BROWSER_SENSORS
            OzC_Gamepad.OnChangeState += Gamepad_OnChangeState;
#endif

            SocketLinkEnabled = true;

            CSS.Box.Position = BoxPosition.Absolute;
            CSSUpdate();

            RefreshConnectionIDList();
            RefreshGamepadConnectionIDList();
            RefreshLegoEV3SensorIDList();
            RefreshDatabaseConnectionIDList();

            FenreRaSnap.Instance.OnMessageReceived += Instance_OnMessageReceived;
            OzConnectionManager.Instance.OnItemAdded += Connection_OnItemAddedOrDeleted;
            OzConnectionManager.Instance.OnItemDeleted += Connection_OnItemAddedOrDeleted;
        }

        #region ConnectionID

        private void Connection_OnItemAddedOrDeleted(object sender, OzEventArgs<OzC> e)
        {
            RefreshConnectionIDList(true);
            RefreshGamepadConnectionIDList(true);
            RefreshLegoEV3SensorIDList(true);
            RefreshDatabaseConnectionIDList(true);
        }

        void RefreshConnectionIDList(bool refreshJS = false)
        {
            if (_connectionIDList == null) return;
            _connectionIDList.Clear();
            var connections = OzConnectionManager.Instance
                .Select().Where(x => x.GetVisiblity() == OzVisibility.Visible)
                .Select(x => x.ID).Distinct();

            _connectionIDList.AddRange(connections);
            _connectionIDList.Sort();
            if (refreshJS) ExecuteJS("InitSnapConnectionList('" + GetConnectionList() + "');");
        }

        string GetConnectionList()
        {
            if (_connectionIDList == null || _connectionIDList.Count == 0) return string.Empty;            
            return string.Join(";;", _connectionIDList);
        }

        #endregion

        #region Message

        void Instance_OnMessageReceived(object sender, OzEventArgs<OzMessage> e)
        {
            var msg = e.Item;
            OzHttpSession session;
            if (CheckSession(msg, out session))
            {
                MessageSend(msg, session);
            }
            else
            {
                MessageSendByUsers(msg);
            }
        }

        private void MessageSendByUsers(OzMessage msg)
        {
            var username = msg.FromAddress;
            foreach (KeyValuePair<string, OzHttpSession> keyValuePair in _sessions)
            {
                if (keyValuePair.Value == null) continue;
                OzHttpSession session;
                CheckSession(msg, out session);
                if (keyValuePair.Value.UserID == username && session == null)
                {
                    MessageSend(msg, keyValuePair.Value);
                }
            }
        }

        private void MessageSend(OzMessage msg, OzHttpSession session)
        {
            bool legoMessage = CheckLegoSensorMessage(msg);
            bool dbMessage = CheckDatabaseMessage(msg);

            if (legoMessage)
                LegoSensorMessageReceived(msg, session);
            else if (dbMessage)
                DatabaseMessageReceived(msg, session);
            else
            {
                string txt = OzHttpUtility.JavaScriptStringEncode(msg.Text.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace("\t", " "));
                ExecuteJS("ozMessageReceived(" + "'" + msg.FromConnection + "', '" + OzHttpUtility.JavaScriptStringEncode(msg.FromAddress) + "', '" + txt + "');", session);
            }
        }

        bool CheckSession(OzMessage msg, out OzHttpSession session)
        {
            session = null;
            var sessionID = msg.Tags.GetTag("HttpSession");
            if (string.IsNullOrEmpty(sessionID)) return true;
            if (!_sessions.TryGetValue(sessionID, out session)) return false;
            return session != null;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            var session = requestParams.Session;
            if (session != null && !_sessions.ContainsKey(session.ID)) _sessions.Add(session.ID, session);

            if (TrySaveSnapBlock(requestParams)) return;

            var base64Project = GetSnapBlock(requestParams);

            requestParams.OnLoads.Add("InitSnapConnectionList('" + GetConnectionList() + "'); InitOzSnap('" + ID + "');");
            if (!string.IsNullOrEmpty(base64Project))
                requestParams.OnLoads.Add("LoadLastSavedStage('" + base64Project + "');");

            var legoFunction = GetOnloadLego(requestParams);
            if (!string.IsNullOrEmpty(legoFunction))
                requestParams.OnLoads.Add(legoFunction);

            var funcGamepad = GetOnloadGamepad();
            if (!string.IsNullOrEmpty(funcGamepad))
                requestParams.OnLoads.Add(funcGamepad);

            var funcDatabase = GetOnloadDatabase();
            if (!string.IsNullOrEmpty(funcDatabase))
                requestParams.OnLoads.Add(funcDatabase);

            base.IndexB(requestParams);
        }

        #region Project Path

        private bool TrySaveSnapBlock(OzHttpRequestParams r)
        {
            string snapProject;
            if (!r.RequestParamList.TryGetValue(SNAP_BLOCK, out snapProject)) return false;
            if (string.IsNullOrEmpty(_snapFilePath)) r.Session.AddOrUpdatePersistentSessionData(SNAP_BLOCK, snapProject);
            return true;
        }

        private string GetSnapBlock(OzHttpRequestParams requestParams)
        {
            _snapFilePath = string.Empty;
            string newProject;
            if (requestParams.RequestParamList.TryGetValue("NewProject", out newProject) && newProject == "true") return string.Empty;
            
            string base64ProjectPath;
            string base64Project;
            if (requestParams.RequestParamList.TryGetValue("File", out base64ProjectPath))
            {
                base64ProjectPath = base64ProjectPath.TrimStart("File__".ToCharArray());
                var projectPath = CyneTraStrings.DecodeFromBase64String(base64ProjectPath);

                if (File.Exists(projectPath) && Path.GetExtension(projectPath).ToLowerInvariant() == ".snap")
                {
                    _snapFilePath = projectPath;
                    return CyneTraStrings.EncodeToBase64String(ZenbeNex.ReadToEnd(projectPath));
                }
            }

            if (requestParams.Session == null) return string.Empty;
            if (!requestParams.Session.TryGetPersistentSessionData(SNAP_BLOCK, out base64Project)) return string.Empty;
            return base64Project;
        }

        #endregion

        void ExecuteJS(string function, OzHttpSession session = null)
        {
            if (string.IsNullOrEmpty(function)) return;
            if (SocketLinkEnabled == true && this.Socket != null)
            {
                this.Socket.Execute(function, session);
            }
            else
            {
                if (session == null)
                {
                    ExecuteInAllBrowsers(function);
                }
                else
                {
                    session.Execute(function);
                }
            }
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            var paramList = request.RequestParamList;
            string caValue;
            if (!paramList.TryGetValue("ca", out caValue)) return;

            if (caValue == "OnMessage")
                handleMessageSendRequest(paramList);
            else if (caValue == "DatabaseQuery")
                handleDatabaseMessageRequest(caValue, paramList);
            else if (caValue.StartsWith("Lego"))
                handleLegoMessageRequest(caValue, paramList);
        }

        private void handleMessageSendRequest(Dictionary<string, string> parameters)
        {
            string messageText;
            parameters.TryGetValue("messageText", out messageText);
            string toConnection;
            parameters.TryGetValue("toConnection", out toConnection);
            string toAddress;
            parameters.TryGetValue("toAddress", out toAddress);
            string messageTagsJson;
            parameters.TryGetValue("messageTags", out messageTagsJson);

            OzMessageTagsHandle messageTags = null;
            if (!string.IsNullOrEmpty(messageTagsJson))
                messageTags = Newtonsoft.Json.JsonConvert.DeserializeObject<OzMessageTagsHandle>(messageTagsJson);

            if (messageTags != null && messageTags.Count > 0)
            {
                OzMessage message = new OzMessage(ID, ID, toConnection, toAddress, messageText);
                foreach (var tag in messageTags)
                {
                    message.Tags.AddTag(tag.TagName, tag.TagValue);
                }

                FenreRaSnap.Instance.AppOut(message);
            }
            else if (!string.IsNullOrEmpty(messageText))
            {
                if (string.IsNullOrEmpty(toConnection))
                    FenreRaSnap.Instance.AppOut("", "", messageText);                
                else
                {
                    if (!toConnection.Contains("@")) toConnection += "@localhost";
                    if (string.IsNullOrEmpty(toAddress)) toAddress = toConnection;
                    SendMessageTo(toConnection, toAddress, messageText);
                }
            }
        }

        private void SendMessageTo(string toConnection, string toAddress, string messageText)
        {
            FenreRaSnap.Instance.AppOut(toConnection, toAddress, messageText);
        }

        #endregion

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                _sessions.Clear();
                FenreRaSnap.Instance.OnMessageReceived -= Instance_OnMessageReceived;
                OzConnectionManager.Instance.OnItemAdded -= Connection_OnItemAddedOrDeleted;
                OzConnectionManager.Instance.OnItemDeleted -= Connection_OnItemAddedOrDeleted;
#if BROWSER_SENSORS
                OzC_Gamepad.OnChangeState -= Gamepad_OnChangeState;
#endif
                base.Dispose();
            }
        }

        #region Database

        string GetOnloadDatabase()
        {
            if (!IsDatabaseExtensionIncluded()) return string.Empty;
            return "InitDatabaseConnectionList('" + GetDatabaseConnectionList() + "');";
        }

        private bool IsDatabaseExtensionIncluded()
        {
            return GetHeadElements().Exists(x => x.Source == "snap_Database.js");
        }

        private string GetDatabaseConnectionList()
        {
            if (_databaseConnectionIDList == null || _databaseConnectionIDList.Count == 0) return string.Empty;
            return string.Join(";;", _databaseConnectionIDList);
        }

        void RefreshDatabaseConnectionIDList(bool refreshJS = false)
        {
            if (!IsDatabaseExtensionIncluded()) return;
            if (_databaseConnectionIDList == null) return;
            _databaseConnectionIDList.Clear();
            var connections = OzConnectionManager.Instance
                .Select().Where(x => x.GetVisiblity() == OzVisibility.Visible && x is IOzDatabaseConnection)
                .Query();

            foreach (var c in connections) _databaseConnectionIDList.Add(c.ID);                
            if (refreshJS) ExecuteJS("InitDatabaseConnectionList('" + GetDatabaseConnectionList() + "');");
        }

        void handleDatabaseMessageRequest(string ca, Dictionary<string, string> parameters)
        {
            if (ca == "DatabaseQuery")
                handleDatabaseQuery(parameters);
        }

        void handleDatabaseQuery(Dictionary<string, string> parameters)
        {
            string query;
            parameters.TryGetValue("query", out query);
            string dbID;
            parameters.TryGetValue("database", out dbID);
            string transactionID;
            parameters.TryGetValue("transactionID", out transactionID);

            if (string.IsNullOrEmpty(query)) return;
            if (string.IsNullOrEmpty(dbID))
            {
                FenreRaSnap.Instance.AppOut("", "", query);
                return;
            }

            if (!dbID.Contains("@")) dbID += "@localhost";
            var appID = FenreRaSnap.Instance.ID;
            OzMessage message = new OzMessage(appID, appID, dbID, "", query);
            message.Tags.AddTag("ID", transactionID);
            FenreRaSnap.Instance.AppOut(message);
        }

        bool CheckDatabaseMessage(OzMessage msg) { return msg.Tags.ContainsTag("SQL"); }

        void DatabaseMessageReceived(OzMessage msg, OzHttpSession session)
        {
            if (!IsDatabaseExtensionIncluded()) return;
            var txt = msg.Text;
            txt = OzHttpUtility.JavaScriptStringEncode(txt);
            var transactionID = OzHttpUtility.JavaScriptStringEncode(msg.Tags.GetTag("ID"));
            ExecuteJS("DatabaseMessageReceived(" + "'" + msg.FromConnection + "', '" + txt + "', '" + transactionID + "');", session);
        }

        #endregion

        #region Gamepad

        string GetOnloadGamepad()
        {
            if (!IsGamepadExtensionIncluded()) return string.Empty;
            return "InitGamepadConnectionList('" + GetGamepadConnectionList() + "', '" + _gamepadConnectionStateList + "');";
        }

        private bool IsGamepadExtensionIncluded()
        {
            return GetHeadElements().Exists(x => x.Source == "snap_Gamepad.js");
        }

        void RefreshGamepadConnectionIDList(bool refreshJS = false)
        {
            if (!IsGamepadExtensionIncluded()) return;
            if (_gamepadConnectionIDList == null) return;
            _gamepadConnectionIDList.Clear();
#if BROWSER_SENSORS
            var connections = OzConnectionManager.Instance
                .Select().Where(x => x.GetVisiblity() == OzVisibility.Visible && x is OzC_Gamepad)
                .Query();
            List<OzGamepadState> states = new List<OzGamepadState>();
            foreach (var c in connections)
            {
                var gamepad = c as OzC_Gamepad;
                _gamepadConnectionIDList.Add(gamepad.ID);
                states.Add(gamepad.State);
            }
            _gamepadConnectionStateList = OzSerialize.SerializeJsonToString(states);
#endif
            if (refreshJS) ExecuteJS("InitGamepadConnectionList('" + GetGamepadConnectionList() + "', '" + _gamepadConnectionStateList + "');");
        }

        string GetGamepadConnectionList()
        {
            if (_gamepadConnectionIDList == null || _gamepadConnectionIDList.Count == 0) return string.Empty;
            return string.Join(";;", _gamepadConnectionIDList);
        }

#if BROWSER_SENSORS
        void Gamepad_OnChangeState(object sender, StateEventArgs e)
        {
            OzMessage msg = e.Message;
            OzHttpSession session;
            if (CheckSession(msg, out session))
            {
                string stateJson = OzSerialize.SerializeJsonToString(e.State);
                ExecuteJS("GamepadChangeState(" + "'" + msg.FromConnection + "', '" + stateJson + "'); ", session);
            }
        }
#endif

        #endregion

        #region Lego

        private string _legoSensorIDList = string.Empty;
        private string _legoSensorTypeList = string.Empty;

        private string GetOnloadLego(OzHttpRequestParams requestParams)
        {
            if (!IsLegoExtensionIncluded()) return string.Empty;

            var legoMotorFunction = string.Empty;
            if (!TrySaveLegoMotorSpeed(requestParams))
            {
                var legoMotorSpeed = GetLegoMotorSpeed(requestParams);
                if (!string.IsNullOrEmpty(legoMotorSpeed))
                    legoMotorFunction = "InitLegoEV3MotorSpeed(" + legoMotorSpeed + "); ";
            }

            return "InitLegoEV3SensorList('" + _legoSensorIDList + "', '" + _legoSensorTypeList + "'); " + legoMotorFunction;
        }

        const string LEGOMOTORSPEED = "SnapLegoMotorSpeed";

        private bool IsLegoExtensionIncluded()
        {
            return GetHeadElements().Exists(x => x.Source == "snap_EV3.js");
        }

        private bool CheckLegoSensorMessage(OzMessage msg) { return msg.Tags.ContainsTag("LegoSensor"); }

        void LegoSensorMessageReceived(OzMessage msg, OzHttpSession session)
        {
            if (!IsLegoExtensionIncluded()) return;
            var txt = msg.Tags.GetTag("LegoSensorValue");
            if (string.IsNullOrEmpty(txt)) return;

            var logLevel = msg.Tags.GetTag("LegoSensorMode");
            if (!string.IsNullOrEmpty(logLevel)) txt = logLevel + ": " + txt;
            ExecuteJS("LegoSensorMessageReceived(" + "'" + msg.FromConnection + "', '" + OzHttpUtility.JavaScriptStringEncode(msg.FromAddress) + "', '" + OzHttpUtility.JavaScriptStringEncode(txt) + "');", session);
        }

        void handleLegoMessageRequest(string ca, Dictionary<string, string> parameters)
        {
            switch (ca)
            {
                case "LegoLEDSet":
                    handleLegoLEDMessage(parameters);
                    break;
                case "LegoLCD":
                    handleLegoLCDMessage(parameters);
                    break;
                case "LegoPlayFrequency":
                    handleLegoSpeakerMessage(parameters);
                    break;
                case "LegoMotorCommand":
                    handleLegoMotorCommand(parameters);
                    break;
                case "LegoGyroSensor":
                    handleLegoGyroSensor(parameters);
                    break;
                default:
                    break;
            }
        }

        void handleLegoLEDMessage(Dictionary<string, string> parameters)
        {
            string ledMode;
            if (!parameters.TryGetValue("LEDMode", out ledMode)) return;

#if LEGO
            sendMessageToLegoDevices<IOzLegoLED>(ledMode);
#endif
        }

        void handleLegoLCDMessage(Dictionary<string, string> parameters)
        {
            string message;
            if (!parameters.TryGetValue("LegoLCDMessage", out message)) return;
            string sensorId;
            parameters.TryGetValue("LegoLCDID", out sensorId);

#if LEGO
            sendMessageToLegoDevices<IOzLegoLCD>(message, sensorId);
#endif
        }

        void handleLegoSpeakerMessage(Dictionary<string, string> parameters)
        {
            string message;
            if (!parameters.TryGetValue("SpeakerMessage", out message)) return;

#if LEGO
            sendMessageToLegoDevices<IOzLegoSpeaker>(message);
#endif
        }

        void handleLegoMotorCommand(Dictionary<string, string> parameters)
        {
            string message;
            if (!parameters.TryGetValue("MotorMessage", out message)) return;
            string sensorId;
            parameters.TryGetValue("MotorID", out sensorId);

#if LEGO
            sendMessageToLegoDevices<IOzLegoMotorController>(message, sensorId);
#endif
        }

        void handleLegoGyroSensor(Dictionary<string, string> parameters)
        {
            string message;
            if (!parameters.TryGetValue("GyroMessage", out message)) return;
            string sensorId;
            if (!parameters.TryGetValue("GyroID", out sensorId))
                if (string.IsNullOrEmpty(sensorId)) return;

#if LEGO
            sendMessageToLegoDevices<IOzLegoSensor>(message, sensorId);
#endif
        }

        void sendMessageToLegoDevices<T>(string message, string sensorId = null)
        {
            if (string.IsNullOrEmpty(message)) return;
            if (sendMessageToLegoDevice(message, sensorId)) return;

            var connections = OzConnectionManager.Instance
                .Select().Where(x => x is T).Select(x => x.ID).Distinct();
            if (connections == null) return; 
            foreach (var id in connections)
            {
                SendMessageTo(id, id, message);
            }
        }

        bool sendMessageToLegoDevice(string message, string sensorId)
        {
            if (string.IsNullOrEmpty(sensorId)) return false;
            var connection = OzConnectionManager.Instance.FindItem(sensorId);
            if (connection == null) return false;
            SendMessageTo(sensorId, sensorId, message);
            return true;
        }

        void RefreshLegoEV3SensorIDList(bool refreshJS = false)
        {
#if LEGO
            var connections = OzConnectionManager.Instance.Select()
                .Where(x => x is IOzLegoSensor || x is IOzLegoLCD);

            var connectionIDList = connections.Select(x => x.ID);
            _legoSensorIDList = string.Join(";;", connectionIDList);

            var connectionTypeList = connections.Select(x => x.EntityDescription.NiceTypeNameShort.ToLowerInvariant().Trim());

            _legoSensorTypeList = string.Join(";;", connectionTypeList);

#endif
            if (refreshJS) ExecuteJS("InitLegoEV3SensorList('" + _legoSensorIDList + "', '" + _legoSensorTypeList + "');");
        }

        private bool TrySaveLegoMotorSpeed(OzHttpRequestParams requestParams)
        {
            string snapProject;
            if (!requestParams.RequestParamList.TryGetValue(LEGOMOTORSPEED, out snapProject)) return false;
            requestParams.Session.AddOrUpdatePersistentSessionData(LEGOMOTORSPEED, snapProject);
            return true;
        }

        private string GetLegoMotorSpeed(OzHttpRequestParams requestParams)
        {
            if (requestParams.Session == null) return string.Empty;
            string value;
            if (!requestParams.Session.TryGetPersistentSessionData(LEGOMOTORSPEED, out value)) return string.Empty;
            return value;
        }

        #endregion
    }
}
