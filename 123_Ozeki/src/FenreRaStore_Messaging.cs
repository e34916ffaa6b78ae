/*
 * Handles signed, encoded messages exchanged with a store controller through an OzStoreClient, and
 * builds the host's own outgoing messages. OnStoreMessageReceived wraps dispatchMessage, which
 * checks the signature against store.Certificate and deserializes the text into an OzPDU_AppStore.
 * Data-list requests are routed by their Name to serveRequest_ handlers, and ping and pong PDUs go
 * to their own handlers. Replies and outgoing messages are mostly OzPDU_AppStore_DataList objects
 * with a Name and a string array, all sent through sendMessage_ToStoreController. Install and
 * uninstall work runs as background jobs, and some flows subscribe to events that remove their own
 * handlers once they fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class FenreRaStore_Messaging
    {
        OzLogSource LogSource;

        /// <summary>
        /// Static, so one dictionary is shared by every instance: it maps a store URL to the last
        /// ping number sent to that store, and Send_Ping creates it on first use.
        /// </summary>
        private static Dictionary<string, int> pingNumber;

        /// <summary>
        /// Only logs the echoed fields, at Warning level like incoming pings, and updates no state.
        /// </summary>
        void serveRequest_Pong(OzStoreClient store, OzPDU_AppStore_Pong pdu)
        {
            if (pdu == null) return;

            store.LogSourceMessaging.Log(LogLevel.Warning, "Pong received: " + pdu.Number + ", " + pdu.ID + ", " + pdu.CreateDate);
        }

        /// <summary>
        /// Only the first data element is used, and a null or empty name is ignored; after the
        /// rename the host re-registers, because the register data carries the friendly name.
        /// </summary>
        void serveRequest_DeviceRename(OzStoreClient store, OzPDU_AppStore_DataListRequest pduRequest)
        {
            if (pduRequest == null) return;
            if (pduRequest.Data == null || pduRequest.Data.Length == 0) return;

            string newDeviceNameFriendly = pduRequest.Data[0];

            if (String.IsNullOrEmpty(newDeviceNameFriendly)) return;

            OzFeatureMyComputer.Instance.DeviceNameFriendly = newDeviceNameFriendly;
            sendMessage_Register(store);
        }

        /// <summary>
        /// Replies with the cached log of a named log source, or of the store client's own source
        /// when no name is given or the name matches no known source.
        /// </summary>
        void serveRequest_Log(OzStoreClient store, OzPDU_AppStore_DataListRequest pduRequest)
        {
            if (pduRequest == null) return;

            //name of logsource included?
            //if yes, use it
            //if no, use store client

            OzLogSource logSource = store.LogSource;

            if (pduRequest.Data != null && pduRequest.Data.Length > 0)
            {
                string logSourceName = pduRequest.Data[0];
                if (OzSystemLogger.GetAllLogSourceNames().Contains(logSourceName))
                {
                    logSource = OzLogSource.Create(logSourceName);
                }
            }

            //find all cached logmessages

            OzLogConsumer cache = OzSystemLogger.GetPrimaryCacheConsumer(logSource);

            // With no primary cache consumer the request gets no reply at all.
            if (cache == null) return;

            List<OzLogMessage> cacheCopy = cache.GetLogCacheCopy();

            StringBuilder sb = new StringBuilder();

            foreach (OzLogMessage item in cacheCopy)
            {
                sb.AppendLine(item.ToString());
            }

            //create message
            //send

            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList() { Name = "Log", Data = new string[] { 
            logSource.Name,
            OzDateTime.NowMySQLString,
            sb.ToString()
            } };

            this.sendMessage_ToStoreController(store, pdu);
        }

        /// <summary>
        /// Needs no request data; every known log source name becomes one element of the reply.
        /// </summary>
        void serveRequest_LogSourceList(OzStoreClient store)
        {
            List<string> logSourceNames = OzSystemLogger.GetAllLogSourceNames();
            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList() { Name = "Log source list", Data = logSourceNames.ToArray() };

            this.sendMessage_ToStoreController(store, pdu);
        }

        /// <summary>
        /// Logs the ping, then answers at once with a pong that echoes its number and ID.
        /// </summary>
        void serveRequest_Ping(OzStoreClient store, OzPDU_AppStore_Ping pdu)
        {
            if (pdu == null) return;

            store.LogSourceMessaging.Log(LogLevel.Warning, "Ping received: " + pdu.Number + ", " + pdu.ID + ", " + pdu.CreateDate);
            Send_Request_Pong(store, pdu);
        }

        /// <summary>
        /// The request's data is not read; only a non-null PDU is needed to start the installer
        /// update.
        /// </summary>
        void serveRequest_UpdateInstaller(OzStoreClient store, OzPDU_AppStore_DataListRequest pdu)
        {
            if (pdu == null) return;

            store.LogSourceMessaging.Log(LogLevel.Info, "Update installer requested.");

            OzFeatureInstaller.Instance.UpdateInstaller(null);
        }

        /// <summary>
        /// The handler is subscribed before the refresh starts, so a completion raised during the
        /// refresh is still caught.
        /// </summary>
        void serveRequest_Update(OzStoreClient store, OzPDU_AppStore_DataListRequest pdu)
        {
            if (pdu == null) return;

            store.LogSourceMessaging.Log(LogLevel.Info, "Update requested.");

            store.OnDownloadPartForPreviewCompleted +=new EventHandler<OzEventArgs<string,string>>(Store_OnDownloadPartForPreviewCompleted);

            OzFeatureInstaller.Instance.PerformRefreshSynchronized();
        }

        /// <summary>
        /// Removes itself on its first call whatever the progress is, so each Update request gets
        /// one check. Only the exact text "100%" starts the update; any other value, such as "50%",
        /// ends the wait with no update.
        /// </summary>
        void Store_OnDownloadPartForPreviewCompleted(object sender, OzEventArgs<string, string> e)
        {
            OzStoreClient store = sender as OzStoreClient;

            if (store != null)
                store.OnDownloadPartForPreviewCompleted -= Store_OnDownloadPartForPreviewCompleted;

            if (e.Item2 == "100%")
            {
                OzAppStore.Instance.PerformUpdateSynchronized();
            }
        }

        /// <summary>
        /// Data[0] is compared with the file-name form of the name and version, and the product's
        /// store URL must equal the requesting store's URL, so a store only matches products that
        /// came from that same store.
        /// </summary>
        void serveRequest_Uninstall(OzStoreClient store, OzPDU_AppStore_DataListRequest pdu)
        {
            if (pdu == null) return;

            if (pdu.Data == null || pdu.Data.Length == 0) return;

            string productSoftwareID = pdu.Data[0];

            OzProductSoftwareInstalled psInstalled = OzProductSoftwareInstalledManager.Instance.Select().Where(psi => psi.Product.ProductHeader.NamePlusVersionAsFileName() == productSoftwareID
            && psi.Product.StoreURL == store.Url).First();
            if (psInstalled == null)
            {
                store.LogSourceMessaging.Log(LogLevel.Warning, "Uninstallation requested, but product software not found in installed product list. "+productSoftwareID);
                return;
            }

            store.LogSourceMessaging.Log(LogLevel.Info, "Uninstallation requested. " + productSoftwareID);

            // The queueing runs as a background CPU_Sync job, and the handler returns before it
            // runs.
            OzFeatureBackground.Instance.Run("FenreRaStore_Messaging/serveRequest_Uninstall", OzJobClass.CPU_Sync, 
                () =>
                {
                    OzUninstallManager.Instance.AddToQueue(psInstalled);
                }
            );
        }

        /// <summary>
        /// Single exit point for every reply and outgoing message in this class.
        /// </summary>
        void sendMessage_ToStoreController(OzStoreClient store, OzPDU_AppStore pdu)
        {
            store.SendMessageToStoreController(pdu);
        }

        /// <summary>
        /// The ping's CreateDate becomes the pong's RequestDate, and Number and ID are copied, so
        /// the pinging side can match the answer to its ping.
        /// </summary>
        public void Send_Request_Pong(OzStoreClient store, OzPDU_AppStore_Ping pduPing)
        {
            OzPDU_AppStore_Pong pdu = new OzPDU_AppStore_Pong() { RequestDate = pduPing.CreateDate, Number = pduPing.Number, ID = pduPing.ID };

            OzSerialize.Serialize_Env(pdu);

            sendMessage_ToStoreController(store, pdu);
        }

        /// <summary>
        /// Numbers count per store URL starting from 0, so the first ping to a URL carries "1" and
        /// the next carries "2"; the ID is a fresh random string each time.
        /// </summary>
        public void Send_Ping(OzStoreClient store)
        {
            if (pingNumber == null)
                pingNumber = new Dictionary<string, int>();

            if (!pingNumber.ContainsKey(store.Url)) pingNumber.Add(store.Url, 0);

            int num = pingNumber[store.Url];
            num++;
            pingNumber[store.Url] = num;

            OzPDU_AppStore_Ping pdu = new OzPDU_AppStore_Ping() { Number = num.ToString(), ID = CyneTraStrings.RandomString() };
            sendMessage_ToStoreController(store, pdu);
        }

        public void sendMessage_ProductInstallRequest(OzStoreClient store, string productNamePlusVersion)
        {
            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList();
            pdu.Name = "ProductInstallRequest";
            // Data order is [product name plus version, hardware ID, station ID].
            pdu.Data = new string[] { productNamePlusVersion, OzFeatureLicensing.Instance.Hardware.ID, OzFeatureMyComputer.StationID };
            sendMessage_ToStoreController(store, pdu);
        }

        public void sendMessage_RegisterAccount(OzStoreClient store, OzValmeNia account)
        {
            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList();
            pdu.Name = "RegisterAccount";
            // A null name or phone number is sent as an empty string; the order is email, name,
            // phone, station ID, public key.
            pdu.Data = new string[] { account.Email, account.Name ?? "", account.PhoneNumber ?? "", OzFeatureMyComputer.StationID, account.RSAKeys.PublicKey };
            sendMessage_ToStoreController(store, pdu);
        }

        public FenreRaStore_Messaging(OzLogSource logSource)
        {
            this.LogSource = logSource;
        }

        /// <summary>
        /// Each reply element has the form "ID; TypeName", using the runtime type name of the
        /// connection.
        /// </summary>
        void serveRequest_ConnectionList(OzStoreClient store)
        {
            List<OzC> connections = OzConnectionManager.Instance.Select().Query();
            List<string> connectionOpts = new List<string>();

            foreach (OzC item in connections)
            {
                connectionOpts.Add(item.ID + "; " + item.GetType().Name);
            }

            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList() { Name = "Connection list", Data = connectionOpts.ToArray() };

            sendMessage_ToStoreController(store, pdu);
        }

        /// <summary>
        /// Data[0] must parse as an int of at least 15, so "10" or "abc" is ignored and "60" is
        /// applied. The store item is then updated in its manager so the new interval is kept.
        /// </summary>
        void serveRequest_DownloadInterval(OzStoreClient store, OzPDU_AppStore_DataListRequest pdu)
        {
            if (pdu.Data == null) return;
            if (pdu.Data.Length == 0) return;

            int number;
            if (!int.TryParse(pdu.Data[0], out number)) return;
            if (number < 15) return; //15 sec limit

            store.SetupMessageDownload(number);
            OzStoreClientManager.Instance.UpdateItem(store);
        }

        /// <summary>
        /// Validation, lookup and install all run inside a CPU_Sync background job, so a bad
        /// request is only logged and no reply is sent.
        /// </summary>
        void serveRequest_Install(OzStoreClient store, OzPDU_AppStore_DataListRequest pdu)
        {
            OzFeatureBackground.Instance.Run("FenreRaStore_Messaging/serveRequest_Install", OzJobClass.CPU_Sync,
                () =>
                {
                    if (pdu == null || pdu.Data == null || pdu.Data.Length == 0)
                    {
                        store.LogSource.Log(LogLevel.Warning, "Product installation requested, but message data not valid.");
                        return;
                    }

                    string productID = pdu.Data[0];
                    string storeUrl = store.Url;

                    store.LogSourceMessaging.Log(LogLevel.Info, "Product installation requested. " + productID);

                    // The query's First() gives null when the product isn't listed yet; then the part
                    // list is downloaded and the product is installed once the store has sent it.
                    OzProduct product = OzProductForInstallManager.Instance.Select().Where(part => part.ProductHeader.NamePlusVersionAsFileName() == productID
                    && part.ProductHeader.StoreURL == storeUrl).First();

                    if (product == null)
                    {
                        serveRequest_DownloadAndInstall(store, storeUrl, productID);
                        return;
                    }

                    OzInstallManager.Instance.Add(product as OzProductSoftware);
                }
            );
        }

        /// <summary>
        /// Both handlers are declared as null first so that each lambda can refer to both of them
        /// when it unsubscribes. Whichever handler fires first for the matching store URL and
        /// product removes both: a load failure just ends the wait, and the arrival of the product
        /// queues its install. Subscriptions are made before the part list download starts, so an
        /// early event is not missed.
        /// </summary>
        void serveRequest_DownloadAndInstall(OzStoreClient store, string storeUrl, string productID)
        {
            EventHandler<OzEventArgs<OzProduct, string>> store_OnProductLoadFailed = null;
            EventHandler<OzEventArgs<OzProduct>> ProductForSaleManager_OnItemAdded = null;

            store_OnProductLoadFailed = (object sender, OzEventArgs<OzProduct, string> e) =>
            {
                if (e.Item1.ProductHeader.StoreURL != storeUrl) return;
                if (e.Item1.ProductHeader.NamePlusVersionAsFileName() != productID) return;

                store.OnProductLoadFailed -= store_OnProductLoadFailed;

                OzProductForInstallManager.Instance.OnItemAdded -= ProductForSaleManager_OnItemAdded;
            };

            ProductForSaleManager_OnItemAdded = (object sender, OzEventArgs<OzProduct> e) =>
            {
                // Items that are not OzProductSoftware are skipped, and the handler stays
                // subscribed.
                if ((e.Item is OzProductSoftware) == false) return;

                if (e.Item.ProductHeader.StoreURL != storeUrl) return;
                if (e.Item.ProductHeader.NamePlusVersionAsFileName() != productID) return;

                store.OnProductLoadFailed -= store_OnProductLoadFailed;

                OzProductForInstallManager.Instance.OnItemAdded -= ProductForSaleManager_OnItemAdded;

                OzInstallManager.Instance.Add(e.Item as OzProductSoftware);
            };

            store.OnProductLoadFailed += store_OnProductLoadFailed;
            OzProductForInstallManager.Instance.OnItemAdded += ProductForSaleManager_OnItemAdded;

            store.Download_Available_PartList();
        }

        void serveRequest_PartList(OzStoreClient store)
        {
            // Uses NamePlusVersion, not the file-name form that Install and Uninstall compare
            // against.
            List<string> instProductNamePVAll = OzProductSoftwareInstalledManager.Instance.Select().Query().Select((OzProductSoftwareInstalled psi) => { return psi.Product.NamePlusVersion; }).ToList();
             
            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList() { Name = "Installed part list", Data = instProductNamePVAll.ToArray() };
            sendMessage_ToStoreController(store, pdu);        
        }

        public void sendMessage_Register(OzStoreClient store)
        {
            OzPDU_AppStore_DataList pdu = new OzPDU_AppStore_DataList();
            pdu.Name = "RegisterHost";

            // Data order is OS version, hardware ID, station ID, RSA public key, device name,
            // friendly name, hardware category, store public IP, and installer version cut to
            // three parts (for example 1.2.3).
            pdu.Data = new string[] { OzFeatureMyComputer.Instance.HardwareDescription.OSVersion, OzFeatureLicensing.Instance.Hardware.ID, OzFeatureMyComputer.StationID, 
                           OzFeatureEncryption.RSAKey.PublicKey, OzFeatureMyComputer.Instance.DeviceName, OzFeatureMyComputer.Instance.DeviceNameFriendly, 
                           OzFeatureMyComputer.Instance.HardwareDescription.HardwareCategory.ToString(),store.PublicIP, OzFeatureExtensions.GetVersion(typeof(Loader_Installer)).ToString(3) };

            this.sendMessage_ToStoreController(store, pdu);
        }

        public void DownloadMessagesFromStore(OzStoreClient store)
        {
            // Asks for messages addressed to this app store's ID.
            store.DownloadMessagesFromStore(OzAppStore.Instance.ID);
        }

        /// <summary>
        /// Always returns true; a failure in dispatch is only logged, with the message text and the
        /// error.
        /// </summary>
        public bool OnStoreMessageReceived(OzStoreClient store, OzMessage pdu)
        {
            store.LogSourceMessaging.Log(LogLevel.Info, "Message received from " + pdu.FromAddress);

            try
            {
                dispatchMessage(store, pdu);
            }
            catch (Exception err)
            {
                store.LogSourceMessaging.Log(LogLevel.Error, "Could not dispatch message. " + pdu.ToString() + " " + err.Message);
            }

            return true;
        }

        OzStoreClient identifyStoreClient(string stationID)
        {
            // Matches an enabled store client whose StationID equals the given value.
            return OzStoreClientManager.Instance.Select().Where(s => s.StationID == stationID && s.Enabled).First();
        }

        void dispatchMessage(OzStoreClient store, OzMessage msg)
        {
            // The signature is checked before decoding, so a message with a bad signature is never
            // deserialized.
            if (msg.IsSignatureValid(store.Certificate) == false)
            {
                store.LogSourceMessaging.Log(LogLevel.Info, "Message received with invalid signature. Message dropped." + msg.ToString());
                return;
            }

            string error;
            // Any result that is not an OzPDU_AppStore becomes null and is dropped like a bad
            // format.
            OzPDU_AppStore pdu = OzSerialize.Deserialize_Env_And_Zip_And_Encrypt(msg.Text, false, null, out error) as OzPDU_AppStore;
            if (pdu == null)
            {
                store.LogSourceMessaging.Log(LogLevel.Info, "Message received with invalid pdu format " + msg.ToString() + " ." + error);
                return;
            }

            if (pdu is OzPDU_AppStore_DataListRequest)
            {
                OzPDU_AppStore_DataListRequest pduData = pdu as OzPDU_AppStore_DataListRequest;

                // A name not listed here is dropped with no log and no reply.
                switch (pduData.Name)
                {
                    case "Rename device": serveRequest_DeviceRename(store, pduData); return;
                    case "Log source list": serveRequest_LogSourceList(store); return;
                    case "Log": serveRequest_Log(store, pduData); return;
                    case "Download interval": serveRequest_DownloadInterval(store, pduData); return;
                    case "Uninstall": serveRequest_Uninstall(store, pduData); return;
                    case "Install": serveRequest_Install(store, pduData); return;
                    case "Installed part list": serveRequest_PartList(store); return;
                    case "UpdateInstaller": serveRequest_UpdateInstaller(store, pduData); return;
                    case "Update": serveRequest_Update(store, pduData); return;
                    case "Connection list": serveRequest_ConnectionList(store); return;
                }
                return;
            }

            if (pdu is OzPDU_AppStore_Ping)
            {
                serveRequest_Ping(store, pdu as OzPDU_AppStore_Ping);
            }

            if (pdu is OzPDU_AppStore_Pong)
            {
                serveRequest_Pong(store, pdu as OzPDU_AppStore_Pong);
            }
        }
    }
}
