/*
 * Encrypts the message text of a connection that also has the messaging power. When an owner is
 * set, the password is loaded from the host's PowerData, an OzAes_GCM instance is created, and
 * PreRouting is registered for outgoing messages and PostRouting for incoming ones. Both
 * interceptors skip system messages and do nothing while the password is empty. Administrators get
 * a tab whose form edits the OzConf_Encryption object; OK writes it back to PowerData and Cancel
 * reloads it.
 */
using Ozeki.OzMgmt_F;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Ozeki
{
    /// <summary>
    /// Holds the one editable setting. The form attributes show it as a simple password box on the
    /// Advanced tab, and the constructor starts it empty so both interceptors stay inactive until a
    /// password is set.
    /// </summary>
    [OzA_Form("EncryptionConfig", TabPage = "General")]
    [DataContract(Name = "OzConf_Encryption", Namespace = "Ozeki")]
    public class OzConf_Encryption : OzManagedItemWithName { 
        [DataMember]
        [OzA_Form("MessageEncryptionPassword", Type = typeof(OzGPC_PasswordBoxSimple), Description = "Set an encryption password for device communication.", Label = "Encryption password", GroupBoxHidden=true, TabPage = "Advanced", GroupBox = "Encryption")]
        public string EncryptionPassword { get; set; }

        public OzConf_Encryption()
        {
            EncryptionPassword = "";
        }
    }


    [OzA_NiceTypeName("Message encryption", ShortName = "Encryption")]
    [OzA_Icon("OzIcon_manufacturing/040-manufacturing.svg")]
    [OzA_Description("Encrypt messages sent by this connection with a pre-shared key. This is useful if you wish to send messages over insecure connections.")]
    [DataContract(Name = "OzPowerMessaging_Encryption", Namespace = "Ozeki")]
    public class OzPowerMessaging_Encryption : OzPowerOfC
    {
        private OzAes_GCM _aes;

        #region Config
        
        /// <summary>
        /// Key under which loadConfig and saveConfig keep the password in PowerData.
        /// </summary>
        private const string configNameEncryptionPassword = "MessagePassword";      
        private OzConf_Encryption _config;

        #endregion 
        
        protected override void OwnerSet()
        {
            base.OwnerSet();

            // Without the messaging power there is nowhere to register interceptors, so setup
            // stops after logging and leaves _config and _aes unset.
            if (!PowerHost.HasPower<OzPowerMessaging>())
            {
                OzLogger.Log(C.M.LogSource, LogLevel.Error, "Cannot install encryption power, because messaging power is not available.");
                return;
            }

            loadConfig();
            initAes();
            
            // Incoming text passes through PostRouting and outgoing text through PreRouting, so
            // both directions use the same password and the same _aes.
            PowerHost.GetPower<OzPowerMessaging>().RegisterInInterceptor(new OzMessageInterceptor("PowerMessaging/Encryption/PostRouting", PostRouting), true);
            PowerHost.GetPower<OzPowerMessaging>().RegisterOutInterceptor(new OzMessageInterceptor("PowerMessaging/Encryption/PreRouting", PreRouting));
        }

        protected void initAes()
        {            
            _aes = new OzAes_GCM(128);
        }

        public bool PreRouting(OzMessageDeliveryTask task)
        {
            // The password is read on every call, so a change to _config applies to the next
            // message without registering the interceptors again.
            string key = _config.EncryptionPassword;
            if (task.Message.IsSystemMessage() || string.IsNullOrEmpty(key))
                return false;
            // The same two numeric arguments are passed to Decrypt in PostRouting. The method
            // returns false whether or not it encrypted.
            task.Message.Text = _aes.Encrypt(task.Message.Text, key, 256, 10000);
            return false;
        }

        public bool PostRouting(OzMessageDeliveryTask task)
        {
            string key = _config.EncryptionPassword;
            if (task.Message.IsSystemMessage() || string.IsNullOrEmpty(key))
                return false;
            string decryptedMessage;
            OzDecryptResult result = _aes.Decrypt(task.Message.Text, key, out decryptedMessage, 256, 10000);
            // Any result other than Ok leaves the text as it arrived, so a message that was not
            // encrypted, or was encrypted with another password, passes through unchanged.
            if (result == OzDecryptResult.Ok)
                task.Message.Text = decryptedMessage;
            return false;
        }

        private void loadConfig()
        {
            // _config is created only once, so a form built over it still refers to the same
            // object after Cancel reloads the password.
            if (_config == null)
                _config = new OzConf_Encryption();

            string pin = "";
            // A missing key gives an empty password, which turns both interceptors off.
            if (!PowerHost.PowerData.TryGetValue(configNameEncryptionPassword, out pin))
            {
                pin = string.Empty;
            }
            _config.EncryptionPassword = pin;
        }

        private void saveConfig()
        {
            // The update lambda writes the same current password, so this both creates and
            // overwrites the entry before PowerData is persisted.
            PowerHost.PowerData.AddOrUpdate(configNameEncryptionPassword, _config.EncryptionPassword, (key, oldvalue) => _config.EncryptionPassword);
            PowerHost.SavePowerData();          
        }
        public override Type[] GetDependencies()
        {
            return new[] { typeof(OzPowerMessaging) };
        }
        //--tabs
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();
            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
            {
                tabs.Add(createGroupTab());
            }
            return tabs;
        }

        private OzProvidedTabPage createGroupTab()
        {
            OzGPC form = createGPC_GroupMembershipEditor();
            return new OzProvidedTabPage("Encrpytion", form, "", OzVisibility.Hidden, "OzBlueControlButton OzControlButton", false);
        }

        private OzGPC createGPC_GroupMembershipEditor()
        {
            return createForm();
        }

        private OzGPC_GForm createForm()
        {
            OzGForm_Style style = new OzGForm_Style() { ButtonType = OzButtonSet.OkCancel, IsDescriptionEnabled = true, IsTabcontrolEnabled = true };
            // The form is built over _config. Form_OnModify, which Form_OnAdd also calls, saves
            // it, and Form_OnCancel reloads it from PowerData, discarding unsaved edits.
            OzGPC_GForm cPForm = OzGFormAdmin.Admin(_config, "Encryption password updated.", "", "");
            cPForm.CSS.Box.Margin = "10px";
            cPForm.CSSUpdate();
            cPForm.FormStyle = style;
            cPForm.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
            subscribeFormEvents(cPForm);
            return cPForm;
        }

        private void subscribeFormEvents(OzGPC_GForm form)
        {
            form.OnAdd += Form_OnAdd;
            form.OnModify += Form_OnModify;
            form.OnCancel += Form_OnCancel;
        }

        private void unsubscribeFormEvents(OzGPC_GForm form)
        {
            form.OnAdd -= Form_OnAdd;
            form.OnModify -= Form_OnModify;
            form.OnCancel -= Form_OnCancel;
        }

        private void Form_OnAdd(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            this.Form_OnModify(sender, e);
        }
        private void Form_OnModify(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            saveConfig();
        }

        private void Form_OnCancel(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            loadConfig();
        }
    }
}
