/*
 * Hooks the module into the SMS host's application events and forwards each relevant event to one
 * OzSendEngine thread as a numbered message. OnInit locates and loads the saved settings form and
 * gives the engine the server handle. OnEnable copies the form values into the engine, starts it
 * and posts message 101 to begin its work loop, and OnDisable stops it. Delivery, failure and
 * receive callbacks post 102, 103 and 104 with the SMS, so the database work happens on the engine
 * thread rather than in the callbacks.
 */
using ozApplicationAPI;
using System;
using System.Collections;

namespace fenriBex
{
    public class Main : OzApplicationEventsImpl
    {
        private string configDir = "";
        private string configFileName = "";
        /// <summary>
        /// One form instance lives for the module's lifetime. It is both the settings page returned
        /// to the host and the source of the values copied into the engine.
        /// </summary>
        readonly ConfigForm configForm = new ConfigForm();
        readonly OzSendEngine sender = new OzSendEngine();
        
        public override void OnInit()
        {
            this.configDir = SmsServer.GetConfigDir();
            // The settings file sits in the host's config directory. It is read only if it already
            // exists; otherwise the form keeps its designer defaults.
            configFileName = (configDir + System.IO.Path.DirectorySeparatorChar.ToString()) + "mssqlconfig.txt";
            System.IO.FileInfo inf = new System.IO.FileInfo(configFileName);
            if(inf.Exists)
            {
                SmsServer.LoadForm(configForm, configFileName);
            }
            RegisterMenuItems();
            // The engine needs the server handle before OnEnable starts it, since its work loop
            // logs and sends through it.
            sender.Server = this.SmsServer;
        }

        public override OzApplicationDescription OnGetDescription()
        {
            OzApplicationDescription description = new OzApplicationDescription();
            description.ServiceName = "Database optimized for MS SQL";
            description.ServiceIcon80X56 = "sqlbatch.gif";
            description.ServiceDescription = "This is a high performance SQL to SMS gateway module. It uses batch processing to achieve throughput of 500 MPS or more. It works with Microsoft SQL Server (MS SQL). Please read the following webpage for configuration instructions: <a href='https://docs.sms-gateway.example/sql-batch-setup'>https://docs.sms-gateway.example/sql-batch-setup</a>";
            description.ServiceDescriptionShort = "SQL to SMS.";
            description.ServiceGroup = "Application interfaces";
            description.LicenceName = "MSS";
            return description;
        }

        public override void OnDisable()
        {
            // Work loops on Stoppnow and does not return to the message loop on its own, so the
            // flag is set first to make Work return.
            sender.Stoppnow = true;
            sender.StopAndWait();

            base.OnDisable();
        }

        public override void OnEnable()
        {
            // Settings are copied here rather than read live, so changes on the form take effect
            // only after a disable/enable cycle.
            sender.ConnectionString = configForm.GetConnectionString();
            sender.UpdateAfterSelect = configForm.UpdateAfterSelect();
            sender.BatchSize = configForm.GetBatchSize();
            sender.StoreMessageReferences = configForm.StoreMessageReferences();

            sender.Start();
            // 101 is WM_SEND_SOME, which makes the engine thread enter Work.
            sender.PostMessage(this, 101, null, null, false);

            base.OnEnable();
        }

        public override bool OnMessageDeliveredToNetwork(OzApplicationSMS sms)
        {
            // Reports are handed to the engine instead of being handled here, so the engine's
            // report lists and dictionaries are changed only through its OnMessage.
            sender.PostMessage(this, 102, sms, null, false);
            return true;
        }

        public override bool OnMessageDeliveryToNetworkFailed(OzApplicationSMS sms)
        {
            sender.PostMessage(this, 103, sms, null, false);
            return true;
        }

        public override bool OnMessageReceived(OzApplicationSMS sms)
        {
            sender.PostMessage(this, 104, sms, null, false);
            return true;
        }

        private void RegisterMenuItems()
        {
            SmsServer.RegisterMenuItem("MS SQL settings", true, true);
        }

        public override Object OnMenuItemClick(string menuItemName)
        {
            if (menuItemName == "MS SQL settings")
            {
                return configForm;
            }

            // Unknown menu items get an empty string back.
            return "";
        }

        public override Object OnFormPost(Hashtable postData, string menuItemName)
        {
            if (menuItemName == "MS SQL settings")
            {
                SmsServer.SaveForm(configForm, configFileName);
                // After saving, the engine is restarted so the new connection string, batch size
                // and flags are read into it.
                OnDisable();
                OnEnable();
                return configForm;
            }

            return "";
        }
    }
}
