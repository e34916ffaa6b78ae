/*
 * Connection power that receives messages from the business hub and shows them inside the
 * OzGPC_BusinessProcedure of the target session. Its inbound interceptor sorts the messages: GPC
 * system messages become raw HTML content, MANAGED_ITEM messages become an editable form, and
 * plain text becomes a label. The first edit of such a form is serialized and sent back to the
 * sender as a MANAGED_ITEM message. It depends on the messaging power.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This OzPower is a part of a mechanism which is built for the following purpose.
    /// When an <see cref="OzGPC_BusinessProcedure"/> object is added to the sitemap, that
    /// triggers a <see cref="OzBusinessEvent"/>. The event is processed and its appropriate
    /// handling tasks are executed
    /// </summary>
    [OzA_NiceTypeName("Accept business events on a website")]
    [DataContract(Name = "OzPowerBusiness_WebProcedureHost", Namespace = "Ozeki")]
    public class OzPowerBusiness_WebProcedureHost : OzPowerOfC
    {
        /// <summary>
        /// Target component. Only processManagedItemMessage sets it, through a session lookup; the
        /// GPC and text paths reuse the last one found and change nothing while it is null.
        /// </summary>
        public OzGPC_BusinessProcedure  GPC;

        protected override void OwnerSet()
        {
            setupMsgInterceptor();
        }

        public override void OwnerUninstalled()
        {
        }

        private void setupMsgInterceptor()
        {
            C.Msg.RegisterInInterceptor(new OzMessageInterceptor("PowerBusiness/In", inInterceptor), false);
        }

        /// <summary>
        /// Returns true only for Success; Ignored, which comes from a system message with an
        /// unknown command, gives false.
        /// </summary>
        private bool inInterceptor(OzMessageDeliveryTask task)
        {
            if (ProcessIntercepted(task) == OzProcResult.Success)
                return true;
            else
                return false;
        }

        public OzProcResult ProcessIntercepted(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
            {
                OzMessageSystem decodedSysMsg = OzMessageSystem.Decode(task.Message);
                if (decodedSysMsg.Command == "GPC")
                {
                    return processGPCMessage(decodedSysMsg);
                }
                else if (decodedSysMsg.Command == "MANAGED_ITEM")
                {
                    return processManagedItemMessage(task.Message, decodedSysMsg);
                }

                return OzProcResult.Ignored;
            }
            else
            {
                // Plain text messages always count as handled; the result of processTextMessage is
                // not used.
                processTextMessage(task.Message);
                return OzProcResult.Success;
            }
        }

        private OzProcResult processGPCMessage(OzMessageSystem decodedMessage)
        {
            string id = decodedMessage.Params["ID"];
            // The content is built before the null check, so it is thrown away when no component
            // is known yet.
            OzGPC_HtmlRaw gpc = new OzGPC_HtmlRaw(decodedMessage.Params["CONTENT"]);
            gpc.ID = id;

            if (GPC == null)
                return OzProcResult.Success;

            if (GPC.Content != null)
                GPC.Content.Dispose();

            GPC.Content = gpc;
            GPC.Socket.Refresh();
            GPC.Refresh();
            return OzProcResult.Success;
        }

        private OzProcResult processManagedItemMessage(OzMessage message, OzMessageSystem decodedMessage)
        {
            string className;
            // A null item means there is nothing to show, and Success is still returned so the
            // interceptor reports the message as handled.
            object item = OzSerialize.Deserialize_Env(decodedMessage.Params["CONTENT"], out className);
            if (item == null)
                return OzProcResult.Success;

            OzGPC_BusinessForm form = new OzGPC_BusinessForm(item as OzManagedItem);
            form.OnDataAvailable += Form_OnDataAvailable;
            // The original message is kept on the form so the reply can be addressed back to its
            // sender.
            form.Message = message;

            // The component comes from the session named by the message's ToAddress, where
            // OzGPC_BusinessProcedure stored itself before sending.
            this.GPC = findGPC(message);
            if (GPC == null)
                return OzProcResult.Success;

            if (GPC.Content != null)
                GPC.Content.Dispose();

            GPC.Content = form;
            GPC.Socket.Refresh();
            GPC.Refresh();
            return OzProcResult.Success;
        }

        private OzGPC_BusinessProcedure  findGPC(OzMessage message)
        {
            string address = message.ToAddress;
            OzHttpSession session = OzHttpSessionManager.Instance.Find(address);
            if (session == null)
                return null;

            return session.GetSessionData("BusinessProcedure.GPC", null) as OzGPC_BusinessProcedure ;
        }

        private void Form_OnDataAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            ((OzGPC_BusinessForm)sender).OnDataAvailable -= Form_OnDataAvailable;

            // The handler has just been removed, so only the first modification of a form is ever
            // sent back.
            OzMessage message = ((OzGPC_BusinessForm)sender).Message;
            string userObject = OzSerialize.Serialize_Env(e.Item);
            OzMessageSystem decodedSysMsg = new OzMessageSystem();
            decodedSysMsg.Command = "MANAGED_ITEM";
            decodedSysMsg.Params.TryAdd("CONTENT", userObject);

            OzMessage userObjMsg = new OzMessage();
            userObjMsg.Text = decodedSysMsg.ToString();
            userObjMsg.FromConnection = C.ID;
            // The reply goes to the connection and address that the original message came from.
            userObjMsg.ToConnection = message.FromConnection;
            userObjMsg.ToAddress = message.FromAddress;
            C.Msg.Out(userObjMsg);
        }

        private OzProcResult processTextMessage(OzMessage msg)
        {
            OzGPC_Label gpc = new OzGPC_Label(msg.Text);

            if (GPC == null)
                return OzProcResult.Success;

            if (GPC.Content != null)
                GPC.Content.Dispose();

            GPC.Content = gpc;
            GPC.Socket.Refresh();
            GPC.Refresh();
            return OzProcResult.Success;
        }

        public override System.Type[] GetDependencies()
        {
            return new System.Type[]{typeof(OzPowerMessaging)};
        }
    }
}
