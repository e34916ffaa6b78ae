/*
 * Its in interceptor, PowerChat/In/2, rewrites an incoming message in place. The message is
 * addressed to this connection and stamped with the local station as sender station. Localhost in
 * the sender address is replaced by C.Domain, and an attachment is turned into a file chat
 * message. It returns false after the rewrite.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Forward in to network")]
    [DataContract(Name = "OzPowerChat_ForwardInToNetwork", Namespace = "Ozeki")]
    public class OzPowerChat_ForwardInToNetwork : OzPowerOfC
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
            C.Msg.RegisterInInterceptor(new OzMessageInterceptor("PowerChat/In/2", InInterceptorForChat), true);
        }
        private bool InInterceptorForChat(OzMessageDeliveryTask task)
        {
            _ = task.RoutingResult.From;
            string fromAddress = task.Message.FromAddress;
            OzMessage msg = task.Message;
            msg.ToConnection = C.ID;
            // Unlike OzPowerChat_ForwardIn, FromStation is always overwritten here, not only when
            // it is empty.
            msg.FromStation = OzFeatureMyComputer.StationID;
            msg.FromAddress = CyneTraStrings.changeLocalhostToDomain(fromAddress, C.Domain, true);//Someone connected from different domain still Needs to see message as being from localhost//!11009

            if (msg.AttachmentPresent())
            {
                C.PowerHost.GetPower<OzPowerAccount>().Account.convertMessageWithFileAttachmentToFileChatMessage(msg);
            }

            return false;
        }
    }
}
