/*
 * Shows each message delivered to a web client on the page hosted by the GPC business procedure,
 * and sends edited items back to their sender. In sorts messages into GPC, managed item and plain
 * text branches. Each branch disposes whatever GPC.Content held, installs a new element, then
 * refreshes the socket and then the GPC. Managed items become a business form whose
 * OnDataAvailable handler serializes the updated item and sends it back to the connection and
 * address the original request came from. GPC must be assigned before any message arrives, since
 * every branch dereferences it.
 */
using System;

namespace Ozeki
{

	/// <summary>
	/// The WebVisitor is the part of the GPC (general purpose communicator) that is assigned to the current HTML client.
	///	</summary>
	/// <remarks>
	///	All comunication goes through this object on the ozeki side.
	///	</remarks>
	public class OzC_WebVisitor : OzC
	{
		#region properties

		/// <summary>
		/// This property stores the GPC business process object that "hosts" this WebVisitor class.
		/// </summary>
		public OzGPC_BusinessProcedure GPC;

		#endregion

		#region methods

        /// <summary>
        /// This method indicates whether the communicator object is persisted between sessions or not.
        /// </summary>
        /// <returns>The persistence type of the communicator, which is always <c>None</c>.</returns>
        public override OzPersistanceType IsPersistent()
        {
            // currently there is no reason to persist this object
            return OzPersistanceType.Memory;
        }

        /// <summary>
        /// Whether logging is to be done to file when running in standalone mode. 
        /// </summary>
        protected override bool IsLogToFile()
        {
            return false;
        }

        /// <summary>
        /// connection mode of the device. The default value is <c>OzConnectionMode.Active</c>.
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            get
            {
                return OzConnectionMode.Active;
            }
        }

		/// <summary>
		/// Processes received messages that are to be passed into the system.
		///	</summary>
		/// <param name="task">A message delivery task.</param>
		/// <returns>
		///		<para><c>Received</c> when the message has been successfully received which can be:</para>
		///		<para>	a GPC or managed item system message, whose content is shown on the page,</para>
		///		<para>	or an ordinary text message, that is shown as a label.</para>
		///		<para><c>Failed</c> when the message is an unknown system message.</para>
		///	</returns>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			// System messages are decoded and dispatched by command; anything else is treated as
			// plain text and shown as a label.
			if (task.Message.IsSystemMessage())
			{// system messages
				OzMessageSystem system = OzMessageSystem.Decode(task.Message);
				// Only GPC and ManagedItem commands are handled; any other command returns Failed
				// without touching the page.
				if (system.Command == OzMessageSystem.CommandType.GPC)// gpc message
					return processGPCMessage(system);
				else if (system.Command == OzMessageSystem.CommandType.ManagedItem)// managed item
					return processManagedItemMessage(task.Message, system);
				else// unknown system message
					return OzProcResult.Failed;
			}
			else
				// non-system messages (these are simple plain-text messages)
				return processTextMessage(task.Message);
		}

		/// <summary>
		/// Processes the GPCUpdate message.
		/// <para>These messages are sent from the client application and contain data entry update or other Ajax handling calls on the HTML page</para>
		/// </summary>
		/// <remarks>
		/// This method is called from the Ozeki environment when a message - which has been flagged as a system message - is received for this visitor from the server
		///	</remarks>
		/// <param name="decodedMessage">A system message.</param>
		private OzProcResult processGPCMessage(OzMessageSystem decodedMessage)
		{
			// get parameters:
			string name = decodedMessage.Params["ID"];
			string content = decodedMessage.Params["CONTENT"];

			// set the content:
			OzGPC_HtmlRaw newContent = new OzGPC_HtmlRaw(content);
			// The ID parameter names the raw HTML element, so the client-side ID is carried over
			// to the replacement content.
			newContent.ID = name;
			// The previous content is disposed before it is replaced, so only one element is held
			// at a time; on the first message Content is null and nothing is disposed.
			if (GPC.Content != null)
				GPC.Content.Dispose();
			GPC.Content = newContent;
			// The socket is refreshed before the GPC itself, and all three branches use this same
			// order.
			GPC.Socket.Refresh();
			GPC.Refresh();

			// the message has been completly processed:
			return OzProcResult.Processed;
		}

		/// <summary>
		/// Processes messages of the managed item system message
		/// </summary>
		/// <remarks>
		/// This method is called from the Ozeki environment when a message - which has been flagged as a system message - is received for this visitor from the server
		/// </remarks>
		/// <param name="message">The message from the ozeki management</param>
		/// <param name="decodedMessage">The decoded message</param>
		/// <returns><c>Received</c> when the message has been processed.</returns>
		private OzProcResult processManagedItemMessage(OzMessage message, OzMessageSystem decodedMessage)
		{
			string outCompact;
			// CONTENT is deserialized with the same false and null arguments that the reply passes
			// to Serialize_Env_AndZip_AndEncrypt, so both directions must keep matching settings;
			// the as cast hands null to the form when the payload is not an OzManagedItem.
			OzGPC_BusinessForm form = new OzGPC_BusinessForm(OzSerialize.Deserialize_Env_And_Zip_And_Encrypt(decodedMessage.Params["CONTENT"], false, null, out outCompact) as OzManagedItem);
			form.OnDataAvailable += new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnDataAvailable);
			// The original message is kept on the form so the reply can later be routed back to
			// its sender.
			form.Message = message;

			// set the content:
			if (GPC.Content != null)
				GPC.Content.Dispose();
			GPC.Content = form;

			GPC.Socket.Refresh();
			GPC.Refresh();

			// the message has been completly processed:
			return OzProcResult.Processed;
		}

		/// <summary>
		/// Forwards the OnDataAvailable event
		/// </summary>
		/// <param name="sender">the business form raising the event</param>
		/// <param name="e">event arguments containing the updated item</param>
		private void Form_OnDataAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
		{
			OzGPC_BusinessForm form = ((OzGPC_BusinessForm)sender);
			// Removing a newly created delegate works because delegates compare equal by target
			// and method, so each form answers at most once.
			form.OnDataAvailable -= new EventHandler<OzAjaxUpdateArgs_WithItem>(Form_OnDataAvailable);

			// send updated item back to client
			OzMessage request = form.Message;
			string content = OzSerialize.Serialize_Env_AndZip_AndEncrypt(e.Item, false, null);
			OzMessageSystem responseSystem = new OzMessageSystem();
			responseSystem.Command = OzMessageSystem.CommandType.ManagedItem;
			// The reply carries only a CONTENT parameter with the serialized item, mirroring what
			// processManagedItemMessage reads.
			responseSystem.Params.TryAdd("CONTENT", content);
			OzMessage response = new OzMessage();
			response.Text = responseSystem.ToString();
			// FromConnection is this communicator's ID, and the destination is the request's
			// source connection and address; for example, a request from connection A at address X
			// is answered to A at X.
			response.FromConnection = ID;
			response.ToConnection = request.FromConnection;
			response.ToAddress = request.FromAddress;
			Msg.Out(response);
		}

		/// <summary>
		/// Processes business messages.
		///	</summary>
		/// <remarks>
		/// This method is called from the Ozeki environment when a message is received for this visitor from the server
		///	</remarks>
		/// <param name="msg">An ordinary text message (non system message).</param>
		private OzProcResult processTextMessage(OzMessage msg)
		{
			// present MT message received from ozeki to the user:
            OzGPC_Label label = new OzGPC_Label(msg.Text);
			if (GPC.Content != null)
				GPC.Content.Dispose();
			// The label shows the message text as it is, and text messages return Processed just
			// like both system branches.
			GPC.Content = label;

			// show the message:
			GPC.Socket.Refresh();
			GPC.Refresh();

			// the message has been completly processed:
			return OzProcResult.Processed;
		}

		#endregion
	}
}
