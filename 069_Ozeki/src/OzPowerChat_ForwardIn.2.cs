/*
 * Provides an in interceptor named PowerChat/In/1. It hands chat messages from senders that have
 * the account power to this connection's chat account for user-to-user processing.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Forward in")]
    [DataContract(Name = "OzPowerChat_ForwardIn", Namespace = "Ozeki")]
    public class OzPowerChat_ForwardIn : OzPowerOfC
    {
        protected override void OwnerSet()
        {
        }

        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerMessaging), typeof(OzPowerAccount) };
        }

        private void setupMsgInterceptor()
        {
            C.Msg.RegisterInInterceptor(new OzMessageInterceptor("PowerChat/In/1", InInterceptorForChat), true);
        }
        /// <summary>
        /// Addresses the message to this connection and station; the sender station is filled in
        /// only when empty. The message then goes on into the account's user-to-user routing.
        /// </summary>
        private bool InInterceptorForChat(OzMessageDeliveryTask task)
        {
            // A sender without OzPowerAccount gets false, and the message is left unchanged.
            if (!task.RoutingResult.From.PowerHost.HasPower<OzPowerAccount>())
            {
                return false;
            }            
            
            string fromAddress = task.Message.FromAddress;
            OzMessage msg = task.Message;
            msg.ToConnection = C.ID;
            msg.ToStation = OzFeatureMyComputer.StationID;
            if (string.IsNullOrEmpty(msg.FromStation))
            {
                msg.FromStation = OzFeatureMyComputer.StationID;
            }

            var account = C.PowerHost.GetPower<OzPowerAccount>().Account;
            // The message is wrapped as a user-to-user PDU with forwardToLocal false. The
            // interceptor returns true once the account has taken it.
            account.processFromUser_ChatMessage(new OzPDU_U2U_ChatMessage(msg), forwardToLocal: false);
            return true;
        }
    }
}
