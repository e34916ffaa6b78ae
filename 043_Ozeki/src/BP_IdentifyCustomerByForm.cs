/*
 * Asks the sender of the triggering message to identify themselves, unless the shared task context
 * already holds a customer. OzBE_CustomerIdentificationForm lists the fields asked for. The task
 * serializes an empty form, sends it back to the sender's connection and address through the
 * business hub, and then waits. The reply arrives through SendData, which stores the deserialized
 * item in Context.Data under the CustomerID key and completes the task. The form path built by
 * createForm and Form_OnDataAvailable stores its item in the same way.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Six free-text fields, each tagged with OzA_Form and a name; an empty instance is serialized
    /// as the form content.
    /// </summary>
    public class OzBE_CustomerIdentificationForm : OzManagedItem
    {
        [OzA_Form("Name")]
        public string Name { get; set; }
        [OzA_Form("Company")]
        public string Company { get; set; }
        [OzA_Form("Email")]
        public string Email { get; set; }
        [OzA_Form("Website")]
        public string Website { get; set; }
        [OzA_Form("Country")]
        public string Country{ get; set; }
        [OzA_Form("Message")]
        public string Message{ get; set; }
    }

    public class OzBP_IdentifyCustomerByForm : OzTask, IOzMessaging
    {
        /// <summary>
        /// Context.Data key that is both checked to skip identification and written when an
        /// identity arrives.
        /// </summary>
        private const string CustomerID = "CustomerID";

        protected override OzTaskExecutionMode DoExecute()
        {
            SendFormIfNecessary();
            // Always returns DelayedExecution. Unless the context already holds a customer ID, the
            // task completes only when CallOnTaskCompleted runs in a reply handler.
            return OzTaskExecutionMode.DelayedExecution;
        }

        private void SendFormIfNecessary()
        {
            if (!IsIdentificationNeccessary())
            {
                CallOnTaskCompleted();
                return;
            }

            // Without a message context there is no sender to reply to, so nothing is sent and the
            // task stays pending.
            OzContext_Message c = Context as OzContext_Message;
            if (c == null)
            {
                return;
            }

            OzMessage omtd = createManagedItemMessage();
            // From and to are swapped relative to the incoming message so the form goes back to
            // whoever sent it.
            omtd.FromConnection = OzBusinessHub.Instance.ID;
            omtd.FromAddress = ID;
            omtd.ToConnection = c.Message.FromConnection;
            omtd.ToAddress = c.Message.FromAddress;
            OzBusinessHub.Instance.Msg.Out(omtd);
        }
        private OzMessage createManagedItemMessage()
        {
            string text = OzSerialize.Serialize_Env(new OzBE_CustomerIdentificationForm());
            OzMessageSystem ms = new OzMessageSystem();
            ms.Command= "MANAGED_ITEM";
            ms.Params.TryAdd("CONTENT", text); 
            return new OzMessage() { Text = ms.ToString() };
        }

        private OzMessage createGPCMessage()
        {
            OzGPC form = createForm();
            string html = form.Index().Body;
            OzMessageSystem ms = new OzMessageSystem();
            ms.Command = "GPC";
            ms.Params.TryAdd("ID", form.ID);
            ms.Params.TryAdd("CONTENT", html);
            return new OzMessage() { Text = ms.ToString() };
        }

        private bool IsIdentificationNeccessary()
        {
            if (Context.Data.ContainsKey(CustomerID))
            {
                return false;
            }
            return true;
        }

        private OzGPC createForm()
        {
            OzGPC_BusinessForm form = new OzGPC_BusinessForm(new OzBE_CustomerIdentificationForm());
            form.OnDataAvailable += Form_OnDataAvailable;
            return form;
        }

        private void Form_OnDataAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            (sender as OzGPC_BusinessForm).OnDataAvailable -= Form_OnDataAvailable;
            Context.Data.Add(CustomerID, e.Item);
            CallOnTaskCompleted();
        }

        public event EventHandler<OzPDUTransferEventArgs> OnSubmittingData;
        public event EventHandler<OzPDUTransferEventArgs> OnSubmitSuccessful;
        public event EventHandler<OzPDUTransferEventArgs> OnSubmitFailed;
        public event EventHandler<OzPDUTransferEventArgs> OnDeliverySuccessful;
        public event EventHandler<OzPDUTransferEventArgs> OnDeliveryFailed;
        public event EventHandler<OzPDUTransferEventArgs> OnDataReceived;

        public OzProcResult SendData(object data, out string transferReferenceIDorErrorMessage)
        {
            transferReferenceIDorErrorMessage = "";
            // Data that is not an OzMessage is dropped but still reported as Success, and the out
            // string stays empty.
            if (!(data is OzMessage))
            {
                return OzProcResult.Success;
            }
            processMessage((data as OzMessage));
            return OzProcResult.Success;
        }
        private void processMessage(OzMessage msg)
        {
            //Expecting answer message from form
            if (!msg.IsSystemMessage())
            {
                return;
            }
            string error;
            // Reads the CONTENT parameter of the decoded system message and deserializes it; the
            // as cast yields null if the result is not an OzManagedItem.
            OzManagedItem omi=OzSerialize.Deserialize_Env(OzMessageSystem.Decode(msg).Params["CONTENT"],out error) as OzManagedItem;
            Context.Data.Add(CustomerID, omi);
            CallOnTaskCompleted();
        }
    }
}
