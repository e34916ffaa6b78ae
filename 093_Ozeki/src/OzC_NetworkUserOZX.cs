/*
 * Server-side account for one OZX network user. Submit outcomes are turned into report messages
 * that are sent back or stored until a client can take them. Outgoing delivery goes to the newest
 * connected OZX client. The account is tied to the OZX service type, allows many client
 * connections at once, and copies its communication-logging flag onto each new connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("OZX user", ShortName = "OZX user")]
    [OzA_Icon("ozx-user-typeicon.svg")]
    [OzA_Description(Description = "This is a network user account. This account can be used to provide Ozeki TCP API service to a customer. The OZX protocol is a very fast and efficient protocol to transfer messages. In order to use this account, you must enable the OZX service in Start/Administrative tools/Services.", DescriptionTitle = "Network users", Order = 0)]
    [OzA_FormHeader(DescriptionTitle = "OZX user", DescriptionLabel = "Please provide the configuration settings for the OZX network user account. ")]
    [DataContract(Name = "OzC_NetworkUserOZX", Namespace = "Ozeki")]
    public class OzC_NetworkUserOZX : OzC_NetworkUser, IOzSMSApplication, IOzMonitored, IOzUpdateNotification
    {
        /// <summary>
        /// Builds a submit report with the text "Submit successful." and either sends it now or
        /// keeps it for later delivery.
        /// </summary>
        public override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            sendOrStoreDataForLaterDelivery(this.createSubmitReportMessage(task, "Submit successful."));
        }

        /// <summary>
        /// Same as the accepted case, but the report text is "Submit rejected.".
        /// </summary>
        public override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            sendOrStoreDataForLaterDelivery(this.createSubmitReportMessage(task, "Submit rejected."));
        }

        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Copies the connection list while holding the lock, then searches the copy without the
        /// lock. The copy is sorted newest first, so with OZX connections created at 10:00 and
        /// 10:05 the 10:05 one is returned. Returns null if no connection is an OzP_OZX.
        /// </summary>
        protected override OzP GetFirstAvailableClientForDelivery()
        {
            List<OzP> ozPList;
            lock (this.ClientConnections)
                ozPList = this.ClientConnections.OrderByDescending<OzP, DateTime>(x => x.CreateDate).ToList<OzP>();
            foreach (OzP p in ozPList)
            {
                if (!(p == null) && p is OzP_OZX)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Null if Config is not an OzConf_C_SMSUserOZX.
        /// </summary>
        public OzConf_C_SMSUserOZX ConfigOfImplSmppUser
        {
            get
            {
                return this.Config as OzConf_C_SMSUserOZX;
            }
        }

        /// <summary>
        /// The new config keeps cleanup validity at one day and starts with communication logging
        /// off.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            this.Config = new OzConf_C_SMSUserOZX();
            this.Config.Cleanup.ValidityTime = TimeSpan.FromDays(1.0);
            this.CanLogCommunication = false;
        }

        /// <summary>
        /// True lets several clients log in to this account at once, so delivery has to choose
        /// between connections.
        /// </summary>
        protected override bool IsMultiClientSupported()
        {
            return true;
        }

        /// <summary>
        /// Links this account type to the OZX network service.
        /// </summary>
        protected override Type correspondingServiceType()
        {
            return typeof(OzSrv_OZX);
        }

        public override OzPersistanceType IsPersistent()
        {
            return OzPersistanceType.PersistObjectLevel;
        }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportOnly;
        }

        /// <summary>
        /// The account's logging flag is copied before the base handling runs, so the connection is
        /// set up before base processing sees it.
        /// </summary>
        protected override void HandleClientConnected(OzP p)
        {
            p.Config.CanLogCommunication = this.CanLogCommunication;
            base.HandleClientConnected(p);
        }

        /// <summary>
        /// The event log power is created before the base powers. The messaging, password and
        /// uninstall powers are created after them.
        /// </summary>
        protected override void CreatePowers()
        {
            this.CreatePower(typeof(OzPowerEventLog));
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerMessaging_MPM));
            this.CreatePower(typeof(OzPowerMessaging_Odometer));
            this.CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            this.CreatePower(typeof(OzPowerPassword));
            this.CreatePower(typeof(OzPowerUninstall));
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }

        public OzC_NetworkUserOZX()
        {
        }

        public OzC_NetworkUserOZX(string userName)
          : base(userName)
        {
        }

        /// <summary>
        /// Runs after the account is loaded or created and only writes a boot marker to the debug
        /// log.
        /// </summary>
        protected override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
            OzLogger.Log(this.LogSource, LogLevel.Debug, "-------------- BOOT ---------------");
        }
    }
}
