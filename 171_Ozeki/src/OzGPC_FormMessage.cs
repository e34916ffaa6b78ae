/*
 * Renders a form system message inside a conversation and handles the user's submit or cancel.
 * Parse shows stored HTML if the message already carries an HtmlBody tag; otherwise it builds a
 * live form from the Type or TypeSerialized parameters. The form provider keeps the message and
 * the decoded system message in its Tags, so the submit and cancel handlers recover them from the
 * event sender. Both handlers rewrite the system message, freeze the rendering into HtmlBody,
 * update the local conversation and broadcast a MODIFY message, and a submit also sends the filled
 * message back to the original sender.
 */
using Ozeki.Ext.P2P.GUI;
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_FormMessage : OzGPC_List
    {
        /// <summary>
        /// Live form added by displayForm; sendData and cancelForm disable its buttons, so they
        /// rely on displayForm having set it.
        /// </summary>
        OzGPC_GForm _form;

        public OzGPC_FormMessage()
        {
        }

        /// <summary>
        /// Returns false when nothing could be displayed, which makes DisplayFormMessage return
        /// null.
        /// </summary>
        public bool Parse(OzMessage message, OzMessageSystem sysmsg)
        {
            // An HtmlBody tag means the form was already submitted or cancelled, so the frozen
            // rendering is shown instead of an editable form.
            if (message.Tags.ContainsTag("HtmlBody"))
                return displayHtml(message);
            return displayForm(message, sysmsg);
        }

        private bool displayHtml(OzMessage message)
        {
            OzGPC_HtmlRaw webbrowser = new OzGPC_HtmlRaw(message.Tags.GetTag("HtmlBody"));
            Add(webbrowser);
            return true;
        }

        /// <summary>
        /// Builds the status line; with status "Request cancelled.", a Date D and Name "Survey",
        /// the label reads "Survey form is Request cancelled. at D".
        /// </summary>
        private bool displayStatusMessage(OzMessage message, OzMessageSystem sysmsg, string status)
        {
            var statusMessage = status;
            if (sysmsg.Params.TryGetValue(OzMessageSystem_Form.KEY_Date, out String date))
                statusMessage += " at " + date;
            if (sysmsg.Params.TryGetValue(OzMessageSystem_Form.KEY_Name, out String name))
                statusMessage = $"{name} form is {statusMessage}";
            OzGPC_Label lbl_statusMsg = new OzGPC_Label(statusMessage);
            Add(lbl_statusMsg);
            return true;
        }

        private bool displayForm(OzMessage message, OzMessageSystem sysmsg)
        {
            Type builtType;
            var obj = getFormType(sysmsg, out builtType);

            if (builtType == null) return false;
            _form = (OzGPC_GForm)createForm(builtType, obj, message, sysmsg);
            if (_form == null) return false;

            this.Add(_form);
            _form.Refresh();
            return true;
        }

        /// <summary>
        /// Resolves the form type and a starting object. A type found locally by the Type name, as
        /// for registered forms, is instantiated directly and needs a public parameterless
        /// constructor. Otherwise the type is rebuilt from the exported user form in
        /// TypeSerialized, and the new object receives that form's values. Both failure paths leave
        /// builtType null.
        /// </summary>
        private object getFormType(OzMessageSystem sysmsg, out Type builtType)
        {
            builtType = null;
            if (!sysmsg.Params.TryGetValue(OzMessageSystem_Form.KEY_Type, out String formType))
                return null;
            Type typeLocallyAvailable = OzReflection.GetTypeExCached(formType);
            if (typeLocallyAvailable != null)
            {
                builtType = typeLocallyAvailable;
                return Activator.CreateInstance(typeLocallyAvailable);
            }

            if (!sysmsg.Params.TryGetValue(OzMessageSystem_Form.KEY_TypeSerialized, out String formTypeSerialized))
                return null;

            OzUserForm UserForm = OzUserFormManager.Instance.CreateUserForm(formTypeSerialized);
            if (UserForm == null) return null;
            builtType = UserForm.CreateType();
            var obj = Activator.CreateInstance(builtType);
            UserForm.SetValues(obj);
            return obj;
        }

        /// <summary>
        /// Any exception while building the form gives null, which displayForm reports as false.
        /// </summary>
        private OzGPC createForm(Type t, object obj, OzMessage message, OzMessageSystem sysmsg)
        {
            try
            {
                var formProvGen = new OzGWF_FormProvider4GeneratedFormMultiType(t);
                formProvGen.OnDataCancelled += GForm_OnDataCancelled;
                formProvGen.OnDataForInsertAvailable += GForm_OnDataForInsertAvailable;
                // Stored so the handlers can find which message this form belongs to.
                formProvGen.Tags.TryAdd(KEY_Message, message);
                formProvGen.Tags.TryAdd(KEY_SystemMessage, sysmsg);


                return formProvGen.GetFormForInsertWithObject(obj);
            }
            catch
            {
                return null;
            }
        }

        private const string KEY_Message = "Message";
        private const string KEY_SystemMessage = "SystemMessage";

        private void GForm_OnDataForInsertAvailable(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            OzMessage message;
            OzMessageSystem sysmessage;
            if (!getMessageFromGForm(sender, out message, out sysmessage))
                return;
            sendData(message, sysmessage, e);
        }

        private void GForm_OnDataCancelled(object sender, OzAjaxUpdateArgs_WithItem e)
        {
            OzMessage message;
            OzMessageSystem sysmessage;
            if (!getMessageFromGForm(sender, out message, out sysmessage))
                return;
            cancelForm(message, sysmessage, e);
        }

        /// <summary>
        /// Recovers the message pair that createForm stored in the provider's Tags; returns false
        /// if the sender is another type or if either entry is missing or of the wrong type.
        /// </summary>
        private bool getMessageFromGForm(object sender, out OzMessage message, out OzMessageSystem sysMessage)
        {
            message = null;
            sysMessage = null;

            var formProv = sender as OzGWF_FormProvider4GeneratedFormMultiType;
            if (formProv == null)
                return false;
            if (!formProv.Tags.TryGetValue(KEY_Message, out object objMsg))
                return false;
            if (!formProv.Tags.TryGetValue(KEY_SystemMessage, out object objSysMsg))
                return false;

            message = objMsg as OzMessage;
            if (message == null)
                return false;
            sysMessage = objSysMsg as OzMessageSystem;
            if (sysMessage == null)
                return false;

            return true;
        }


        /// <summary>
        /// Order matters here. The parameters are changed and encoded into message.Text first. The
        /// buttons and status label are updated before convertMessageToHTML, so the frozen HTML
        /// shows the final state. Only then is the filled message sent back and the MODIFY
        /// broadcast.
        /// </summary>
        private void sendData(OzMessage message, OzMessageSystem sysmessage, OzAjaxUpdateArgs_WithItem e)
        {
            // TryAdd keeps an existing Date, while Status and Data overwrite earlier values.
            sysmessage.Params.TryAdd(OzMessageSystem_Form.KEY_Date, OzDateTime.Now.ToString());
            sysmessage.Params.AddOrUpdate(OzMessageSystem_Form.KEY_Status, "Filled", (key, val) => "Filled");
            // This JSON is what OzChatForms.filledOutForm later deserializes from the Data
            // parameter.
            String formData = OzSerialize.SerializeJsonEnvToString(e.Item, null);
            sysmessage.Params.AddOrUpdate(OzMessageSystem_Form.KEY_Data, formData, (key, val) => formData);
            message.Text = sysmessage.Encode();
            updateMessageInConversation(message, e);

            this._form.Ok.Enabled = false;
            this._form.Cancel.Enabled = false;
            displayStatusMessage(message, sysmessage, "The information has been submitted.");
            convertMessageToHTML(message, out String htmlDisplay);
            Refresh();
            replyToSender(message, e);
            sendModification(message, htmlDisplay);
        }


        /// <summary>
        /// Follows the same sequence as sendData but writes no Data and sends no reply to the
        /// sender; only Status and Date change.
        /// </summary>
        private void cancelForm(OzMessage message, OzMessageSystem sysmessage, OzAjaxUpdateArgs_WithItem e)
        {
            sysmessage.Params.TryAdd(OzMessageSystem_Form.KEY_Date, OzDateTime.Now.ToString());
            sysmessage.Params.AddOrUpdate(OzMessageSystem_Form.KEY_Status, "Canceled", (key, val) => "Canceled");
            message.Text = sysmessage.Encode();
            updateMessageInConversation(message, e);
            this._form.Ok.Enabled = false;
            this._form.Cancel.Enabled = false;
            displayStatusMessage(message, sysmessage, "Request cancelled.");
            convertMessageToHTML(message, out String htmlDisplay);
            updateMessageInConversation(message);
            Refresh();
            sendModification(message, htmlDisplay);
        }

        /// <summary>
        /// Captures the current rendering with line breaks removed, stores it as the HtmlBody tag
        /// that Parse checks first, and saves the message.
        /// </summary>
        private void convertMessageToHTML(OzMessage message, out string html)
        {
            html = GetHtmlWithHeads().Replace("\r\n", "");
            message.Tags.AddTag("HtmlBody", html);
            updateMessageInConversation(message);
        }

        /// <summary>
        /// The conversation is found by an ID derived from the message; if none is loaded locally,
        /// nothing is saved.
        /// </summary>
        private void updateMessageInConversation(OzMessage message, OzAjaxUpdateArgs_WithItem e = null)
        {
            String id = OzConversation.CreateID(message);
            var conv = OzConversationManagerLocal.Instance[id];
            if (conv == null)
                return;
            conv.Messages.UpdateItem(message);
        }

        /// <summary>
        /// Sends a MODIFY system message, tied to the original message ID and carrying the frozen
        /// HTML, to the message's recipient through the current conversation; nothing is sent when
        /// that conversation is not loaded.
        /// </summary>
        private void sendModification(OzMessage message, string html)
        {
            OzMessageSystem systemMessage = new OzMessageSystem(message.ID);
            systemMessage.Command = "MODIFY";
            systemMessage.Params.TryAdd("HTMLCONTENT", html);

            String id = OzConversation.CreateID(message);
            var curConversation = OzConversationManagerLocal.Instance[id];
            if (curConversation == null) return;
            OzFriend curOtherGuy = new OzFriend(message.ToConnection, message.ToAddress);
            OzMessage newMessage = OzConversationMessageCreator.CreateOzMessage(curConversation, curOtherGuy);
            newMessage.Text = systemMessage.ToString();
            curConversation.CallOnMessageAddedFromGUI_SendToP2PNetwork(newMessage, false);
        }

        /// <summary>
        /// Forks the filled message and turns it around, with sender and recipient swapped and this
        /// computer as the sending station. It is sent through the account of the connection named
        /// by the session's user ID; without such a connection no reply is sent.
        /// </summary>
        private void replyToSender(OzMessage message, OzAjaxUpdateArgs_WithItem e)
        {
            var replyMsg = message.M.Fork() as OzMessage;
            replyMsg.FromConnection = message.ToConnection;
            replyMsg.FromAddress = message.ToAddress;
            replyMsg.FromStation = OzFeatureMyComputer.StationID;
            replyMsg.ToConnection = message.FromConnection;
            replyMsg.ToAddress = message.FromAddress;
            replyMsg.ToStation = message.FromStation;
            var connection = OzConnectionManager.Instance[e.Session.UserID];
            if (connection == null)
                return;

            connection.PowerHost.GetPower<OzPowerAccount>().Account.SendChatMessage(replyMsg);
        }
    }
}
