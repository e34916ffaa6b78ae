using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;
using Ozeki.VoIP;


namespace Ozeki.PBX {


    [OzA_NiceTypeName("IVR extension")]
    [OzA_Description("This extension can be used to control incoming calls by an OzML script. When this extension receives a call, the given OzML will be executed which operates on the actual call.", DescriptionTitle = "Standard Extensions", Order = -1000)]
    [OzA_FormHeader(DescriptionLabel = "Please specify the general settings of the IVR extension.")]
    [OzA_Icon("oz-ivr-extension.svg")]
    [DataContract(Name = "OzC_PbxExtension_Ivr", Namespace = "Ozeki.PBX")]
    public class OzC_PbxExtension_Ivr : OzC_PbxExtension_Service,  OzIApi, IExtension
    {
        #region Fields
        private OzLogSource logger;
        private ConcurrentList<OzIVRCallHandler> _callHandlers;
        private ConcurrentList<OzIVRRequestHandler> _requestHandlers;
        #endregion

        #region Constructors

        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_PbxExtension_IvrExtension();
        }

        #endregion

        public OzConf_C_PbxExtension_IvrExtension ConfigIvr
        {
            get
            {
                return Config as OzConf_C_PbxExtension_IvrExtension;
            }
        }

        protected override void ConfigUpdated(OzConf_C conf)
        {
            base.ConfigUpdated(conf);
            if (_editor == null)
                return;

            var voicemail = conf as OzConf_C_PbxExtension_IvrExtension;
            if (voicemail == null)
                return;

            if (_editor.Value == voicemail.OzMlScript)
                return;

            _editor.Value = voicemail.OzMlScript;
            _editor.Refresh();
        }

        [DataMember]
        private string _passwordHash
        {
            get
            {
                string str;
                return PowerHost.PowerData.TryGetValue("PasswordHash", out str) ? str : CyneTraStrings.RandomString();
            }
            set
            {
                PowerHost.PowerData.AddOrUpdate("PasswordHash", value, (key, oldvalue) => value);
            }
        }

        [OzA_Form("Password",
            TabPage = "Advanced",
            GroupBox = "Login (HTTP API)",
            GroupBoxHidden = true,
            Description = "If you wish to use the IVR user through the HTTP API, please setup a password",
            LabelPosition = OzA.LabelPosition.Before,
            Type = typeof(OzGPC_PasswordBoxSimple),
            Label = "Password", Order = 1)]
        public virtual string Password
        {
            get
            {
                if (!PowerHost.PowersCreated)
                    return string.Empty;

                return PowerHost.GetPower<OzPowerPassword>().PasswordHash;
            }
            set
            {
                if (!PowerHost.PowersCreated)
                    PowerHost.CreatePower<OzPowerPassword>();

                PowerHost.GetPower<OzPowerPassword>().SetPassword(value);
            }
        }

        protected override void PerformConnect2()
        {
            initIVR();
        }

	    public OzC_PbxExtension_Ivr() {
	    }

	    public OzC_PbxExtension_Ivr(string phoneNumber) : base(phoneNumber) {
	    }

	    protected override void SafeDispose() {
            if (_editor != null)
            {
                _editor.OnCodeSaved -= Editor_OnCodeSaved;
                _editor.Dispose();
                _editor = null;
            }

            if (_saveBtn != null)
            {
                if (_saveBtn.JS != null)
                    _saveBtn.JS.OnClick -= OkButton_OnClick;

                _saveBtn.Dispose();
                _saveBtn = null;
            }
            base.SafeDispose();
        }

        private void initIVR()
        {
            _callHandlers = new ConcurrentList<OzIVRCallHandler>();
            _requestHandlers = new ConcurrentList<OzIVRRequestHandler>();
           
            logger = LogSource;

            initScript();
        }

        public bool IsValidOzML { get; private set; }

        public void initScript()
        {
            var xml = ConfigIvr.OzMlScript;

            var engine = new Ozeki.OzML.OzMLEngine(new OzApi_Context {User = this});
            var result = engine.IsValidResponseSyntax(xml);
            if (result.Code != (int)OzApi_ResponseCodes.Ok)
            {
                OzLogger.Log(logger, LogLevel.Warning, string.Format("Invalid OzML syntax: {0}, {1}", result.Code, result.Message));
                IsValidOzML = false;
            }
            else
            {
                IsValidOzML = true;
            }
        }

        private void CallHandlerCompleted(object sender, EventArgs e)
        {
            _callHandlers.TryRemove((OzIVRCallHandler) sender);
        }

        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
            if (!IsValidOzML)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Incoming call rejected - Invalid XML.");
                call.Reject();
                return;
            }

            var xml = ConfigIvr.OzMlScript;
            var ch = new OzIVRCallHandler(this, call, xml, logger);
            _callHandlers.Add(ch);
            ch.Completed += CallHandlerCompleted;
            ch.Start();
        }

        public event EventHandler<OzEventArgs<OzMessageDeliveryTask>> OnMessageDeliveryTaskReceived;
        private void CallOnMessageDeliveryTaskReceived(OzMessageDeliveryTask task)
        {
            OnMessageDeliveryTaskReceived.Raise(this, new OzEventArgs<OzMessageDeliveryTask>(task), ex => OzLogger.Log(LogSource, LogLevel.Warning, "Could not handle incoming message. " + ex.Message));
        }

        public bool RunRequestScript(string requestOzML, string dialAddress, out string error)
        {
            if (string.IsNullOrEmpty(dialAddress))
            {
                error = "Dial address is required.";
                return false;
            }

            if (!isValidRequestSyntax(requestOzML))
            {
                error = "Request OzML syntax is invalid.";
                return false;
            }

            var rh = new OzIVRRequestHandler(this, dialAddress, requestOzML, logger);
            _requestHandlers.Add(rh);
            rh.Completed += requestHandlerCompleted;
            rh.Start();

            error = string.Empty;
            return true;
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
                return base.In(task);

            var message = task.Message.Text;
            if (isRequestCommand(message))
            {
                var requestOzML = task.Message.Text;
                var dialAddress = task.Message.ToAddress;

                string error;
                if (!RunRequestScript(requestOzML, dialAddress, out error))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Incoming message rejected - " + error);
                    return OzProcResult.Rejected;
                }
            }
            else
            {
                CallOnMessageDeliveryTaskReceived(task);
            }

            return OzProcResult.Accepted;
        }

        private bool isRequestCommand(string query)
        {
            var lower = query.ToLowerInvariant();
            return lower.StartsWith("<request>") && lower.EndsWith("</request>");
        }

        private bool isValidRequestSyntax(string query)
        {
            var engine = new Ozeki.OzML.OzMLEngine(null);
            OzApi_CommandResultStandard res;
            return engine.IsValidRequestSyntax(query, out res);
        }

        private void requestHandlerCompleted(object sender, EventArgs e)
        {
            _requestHandlers.TryRemove((OzIVRRequestHandler) sender);
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();

            CreatePower(typeof(OzPowerPassword));
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var l = new List<OzProvidedTabPage>
            {
                new OzProvidedTabPage("Script", GetMLEditor(), "SuperNode_top_menu.png", OzVisibility.Visible, "OzRedControlButton OzControlButton", false)
            };

            l.AddRange(base.GetTabs(r));

#if API_HELP
            l.Add(new OzProvidedTabPage("Help", GetHelp(), "SuperNode_top_menu.png", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false));
            l.Add(new OzProvidedTabPage("Test", GetTest(), "SuperNode_top_menu.png", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false));
#endif

            return l;
        }


        private OzGPC_CodeEditor _editor;
        private OzGPC_Button _saveBtn;

        public OzGPC GetMLEditor()
        {
            var root = new OzGPC_List();
            root.CSS.Box.Width = "100%";
            root.CSS.Box.PaddingTop = "5px";
            root.Refresh();

            _editor = new OzGPC_CodeEditor(SolvaVexSyntax.XML, true);
            _editor.CSS.Box.Width = "100%";
            _editor.CSS.Box.Height = "100%";

            _editor.OnCodeSaved += Editor_OnCodeSaved;
            if (ConfigIvr != null)
            {
                _editor.Value = ConfigIvr.OzMlScript;
            }
            _editor.Refresh();

            _saveBtn = new OzGPC_Button("Save");
            _saveBtn.AddClass("OzBlueControlButton OzControlButton");
            _saveBtn.JS.OnClick += OkButton_OnClick;
            _saveBtn.CSS.Box.MarginTop = "5px";
            _saveBtn.CSS.Box.Height = "30px";
            _saveBtn.Refresh();

            root.Add(_editor);
            root.Add(_saveBtn);

            return root;
        }

        private void Editor_OnCodeSaved(object sender, CodeUpdatedArgs e)
        {
            EditorSaved(sender);
        }

#if API_HELP
        public OzGPC GetHelp()
        {
            return new OzGPC_Api_Help(this);
        }

        public OzGPC GetTest()
        {
            return new OzGPC_HttpApiTester(this);
        }
#endif

        private void OkButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            EditorSaved(sender);
        }

        private void EditorSaved(object sender)
        {
            if (_editor == null || ConfigIvr == null)
                return;

            var newXml = _editor.Value;

            var validator = new OzValidator_XML();
            string error;
            var isXMLValid = validator.ValidateXmlString(newXml, out error);

            var gpc = sender as OzGPC;
            if (!isXMLValid)
            {
                error = error.Replace("\"", "'");
                gpc.ExecuteInAllBrowsers(@"alert(""" + error + @""", 'Error');");
                return;
            }

            ConfigIvr.OzMlScript = newXml;
            ConfigIvr.CallOnPropertyChanged("OzMlScript");
            var im = M.GetItemManager() as OzItemManager;
            if (im != null)
                im.MasterUpdate(this, false);

            gpc.ExecuteInAllBrowsers(@"alert('Configuration successfully updated!', 'Message');");
        }
    }
}
