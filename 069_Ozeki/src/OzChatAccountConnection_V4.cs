/*
 * Keeps this account's own availability record in OzAvailabilityManagerOfClient in step with
 * ConnectionState, and informs the chat network when the account goes available or unavailable.
 * The record is located with an OzAvailability built from this account as a sample. Local accounts
 * update only the local record and skip the network call.
 */
using Ozeki;
using System;

namespace Ozeki
{
    partial class OzChatAccount : IOzConnectionManagement
    {
        /// <summary>
        /// Runs on load. A record left over from an earlier run is marked disconnected; when there
        /// is no record, nothing is done.
        /// </summary>
        public void setupAvailabiltiy()
        {
            OzAvailability t = new OzAvailability(this);
            OzAvailability av = OzAvailabilityManagerOfClient.Instance.FindAvailability(t);
            if (av == null)
                return;
            av.SetDisconnected();
            OzAvailabilityManagerOfClient.Instance.UpdateItem(av);
        }

        /// <summary>
        /// Sets ConnectionState to Connected first; an existing record that is already Connected
        /// ends the call without contacting the network. If the network refuses, the previous state
        /// is restored and the record is marked disconnected. Otherwise the record is marked
        /// connected and stored through UpdateAvailability.
        /// </summary>
        public void GoAvailable()
        {
            OzConnectionState previousState = this.ConnectionState;
            this.ConnectionState = OzConnectionState.Connected;

            OzAvailability t = new OzAvailability(this);

            OzAvailability a;
            bool created;

            a = OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(t, out created);

            if (!created)
            {
                if (a.ConnectionState == OzConnectionState.Connected)
                    return;
            }

            string errorMessage;
            if ((!IsLocalAccount()) && (!OzFeatureP2P.ChatNetwork.GoAvailable(this, out errorMessage)))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not go available. " + errorMessage);
                this.ConnectionState = previousState;
                a.SetDisconnected();
                return;
            }

            a.SetConnected();
            bool dummy, dummy2;
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(a, out dummy, out dummy2);
        }

        /// <summary>
        /// Without a record, only ConnectionState is set to Disconnected. With a record, the record
        /// is stored as disconnected and the network is informed, but ConnectionState itself is not
        /// changed on this path.
        /// </summary>
        public void GoUnavailable()
        {
            OzAvailability t = new OzAvailability(this);
            OzAvailability av = OzAvailabilityManagerOfClient.Instance.FindAvailability(t);

            if (av == null)
            {
                ConnectionState = OzConnectionState.Disconnected;
                return;
            }

            av.SetDisconnected();
            bool dummy, dummy2;
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(av, out dummy, out dummy2);


            string errorMessage;
            if ((!IsLocalAccount()) && (!OzFeatureP2P.ChatNetwork.GoUnAvailable(this, out errorMessage)))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not go available. " + errorMessage);
                return;
            }

        }

        public event EventHandler OnAway;
        public void GoAway()
        {
            OnAway.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnPresent;
        public void GoPresent()
        {
            OnPresent.Raise(this, EventArgs.Empty);
        }
       
    }
}
