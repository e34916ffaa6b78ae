/*
 * Hands a received chat message to the local connection named by its recipient, through the
 * messaging power of the chat client.
 */
using Ozeki;

namespace Ozeki
{
    partial class OzChatAccount
    {
        /// <summary>
        /// The recipient user@domain must be a connection that has OzPowerAccount. The station
        /// comes from ToConnection or else ToStation; without DomainLogin power, only messages for
        /// this station or "%" pass. The forwarded fork has the station part removed from
        /// ToConnection.
        /// </summary>
        private void ForwardMessageToLocalConnection(OzMessage message)
        {
            string username;
            string domain;
            string stationID;
            CyneTraStrings.GetUsernameAndDomainAndStation(message.ToConnection, out username, out domain, out stationID);
            string connectionid = username + "@" + domain;
            OzC c = OzConnectionManager.Instance[connectionid];
            if (c == null)
            {
                return;
            }

            if (!c.PowerHost.HasPower<OzPowerAccount>())
            {
                return;
            }
            if (string.IsNullOrEmpty(stationID))
            {
                stationID = message.ToStation;
            }
            if ((!isMyStation(stationID)) && (!c.PowerHost.HasPower<OzPowerChat_DomainLogin>()))
            {
                return;
            }

            OzMessage sendMessage = message.M.Fork() as OzMessage;
            sendMessage.ToConnection = CyneTraStrings.GetUsernameAndDomainWithoutStation(message.ToConnection);

            var task = new OzMessageDeliveryTask(sendMessage);
            OzChatClient.Instance.PowerHost.GetPower<OzPowerMessaging>().Out(task, false);
        }     

        /// <summary>
        /// An empty ID returns false. This computer's station or "%" returns true.
        /// </summary>
        private bool isMyStation( string stationID )
        {
            if (string.IsNullOrEmpty(stationID))
            {
                return false;
            }

            if (stationID == OzFeatureMyComputer.StationID)
            {
                return true;
            }

            if (stationID == "%")
            {
                return true;
            }

            return false;
        }
    }
}
