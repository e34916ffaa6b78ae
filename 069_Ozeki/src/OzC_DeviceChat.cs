/*
 * Adds a welcome hint to chat connections: when the account behind this connection opens a
 * conversation, messages older than one day are dropped from it and a one-time help prompt is
 * posted. CreatePowers and PerformUninstall are sealed, so the handler on the account's
 * conversation-open event is attached after all powers exist and detached on uninstall. Subclasses
 * hook in through CreatePowers2 and PerformUninstall2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Connection", ShortName = "Connection")]
    [OzA_Description("This is a connection.")]
    [OzA_Icon("OzSMSMessage.svg")]
    [DataContract(Name = "OzC_DeviceChat", Namespace = "Ozeki")]
    public class OzC_DeviceChat : OzC_Chat
    {
        OzChatAccount Account;
        /// <summary>
        /// Order matters: powers a subclass creates in CreatePowers2 already exist when the account
        /// power is looked up.
        /// </summary>
        protected sealed override void CreatePowers()
        {
            base.CreatePowers();

            CreatePowers2();

            subscribeConversationOpen();
        }

        protected virtual void CreatePowers2()
        {
        }

        private void subscribeConversationOpen()
        {
            // Without an account power, or a chat account (none on the localhost domain), there is
            // no event to subscribe to, and Account stays unset.
            OzPowerAccount p = this.PowerHost.GetPower<OzPowerAccount>();
            if (p == null || p.Account == null)
                return;
            Account = p.Account;
            Account.OnConversationOpen += Account_OnConversationOpen;
        }

        /// <summary>
        /// Looks the account up again from the power instead of relying on the field, detaches the
        /// handler and clears the field.
        /// </summary>
        private void unsubscribeConversationOpen()
        {
            OzPowerAccount p = this.PowerHost.GetPower<OzPowerAccount>();
            if (p == null || p.Account == null)
                return;
            Account = p.Account;
            Account.OnConversationOpen -= Account_OnConversationOpen;
            Account = null;
        }

        /// <summary>
        /// Cleanup runs before the welcome check, so a welcome message older than a day is removed
        /// and a fresh one is posted, while one from two hours ago survives and prevents a
        /// duplicate.
        /// </summary>
        private void Account_OnConversationOpen(object sender, OzEventArgs<OzMessage, OzMessageSystem> e)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindOrCreateConversation(e.Item1);
            cleanupConversation(conv);
            addwelcomeMessageToConversation(conv);
        }

        private void cleanupConversation(OzConversation conv)
        {
            List<OzMessage> oldmessages = conv.Messages.Select().Query();
            List<OzMessage> rm = new List<OzMessage>();

            // Old messages are gathered first and removed in a single call after the loop; a
            // message created 25 hours ago qualifies, one created 23 hours ago does not.
            foreach (OzMessage m in oldmessages)
            {
                if (m.CreateDate.AddDays(1) < OzDateTime.Now)
                {
                    rm.Add(m);
                }
            }

            if (rm.Count > 0)
            {
                conv.Messages.Remove(rm, true);
            }
        }

        private void addwelcomeMessageToConversation(OzConversation conv)
        {
            string welcomeMessageText = "Type 'help' to learn about the commands you can use.";
            // Matching is by exact text, so the prompt is posted at most once while it remains in
            // the conversation.
            foreach (OzMessage m in conv.Messages.Select().Query())
            {
                if ((m.Text == welcomeMessageText))
                {
                    return;
                }
            }
            // The welcome goes to whichever participant is not this connection, using that
            // friend's connection, address and station.
            OzFriend me = new OzFriend(this.ID);
            OzFriend other = conv.OtherParticipant(me);

            OzMessage welcomeMessage = new OzMessage();
            welcomeMessage.FromConnection = this.ID;
            welcomeMessage.FromStation = OzFeatureMyComputer.StationID;
            welcomeMessage.ToConnection = other.ConnectionID;
            welcomeMessage.ToAddress = other.Address;
            welcomeMessage.ToStation = other.StationID;
            welcomeMessage.Text = welcomeMessageText;
            conv.AddIfNotAdded_FromP2PNetwork(welcomeMessage);
        }

        protected sealed override void PerformUninstall()
        {
            unsubscribeConversationOpen();
            PerformUninstall2();
        }

        protected virtual void PerformUninstall2()
        {
        }
    }
}
