/*
 * Input provider for the chat composer that contributes only an emoji selector icon, which carries
 * a checkbox for the account's emoji-replacement setting. The checkbox starts from the account's
 * GuiEmojiReplaceDisabled flag. Toggling it writes the flag back, saves it through the account
 * manager and refreshes the shown message list. Input is null, ReadyToSendMessage always returns
 * true and CallOnMessageSendRequested is empty, so the provider neither blocks nor changes a send;
 * OnInput and OnInputRemoved are never raised in this class. Dispose unhooks and releases the
 * checkbox.
 */
using System;

namespace Ozeki
{
	public class OzGPC_EmojiReplace : OzGPC_List, IOzInputProvider
	{


        private OzFriend _friend;
        private OzChatAccount _account;

        private OzGPC_CheckBox _checkboxsmile;        
        private OzGPC_List _chatMessagesOnGUI;


        public OzGPC_EmojiSelectorIcon EmojiSelectorIcon;

        public OzGPC Icon
        {
            get
            {
                return EmojiSelectorIcon;
            }
        }

        public OzGPC Input
        {
            get
            {
                return null;
            }
        }

        public event EventHandler<OzHttpRequestParams> OnInput;

        public event EventHandler<OzHttpRequestParams> OnInputRemoved;

        public OzGPC_EmojiReplace(OzFriend friend, string textareaID, OzGPC_List chatMessagesOnGUI)
        {
            _chatMessagesOnGUI = chatMessagesOnGUI;
            _friend = friend;
            // friend is dereferenced, so it must not be null; its Account may be null, and then
            // the checkbox handlers do nothing.
            _account = friend.Account;            
            createCheckboxSmile();
            // The checkbox has to be created first because the selector icon is handed it at
            // construction.
            EmojiSelectorIcon = new OzGPC_EmojiSelectorIcon(textareaID, _checkboxsmile);
        }

        private void createCheckboxSmile()
        {
            _checkboxsmile = new OzGPC_CheckBox("AutoSmileReplaceCheck");
            // With no account the box starts unchecked; otherwise it is checked unless replacement
            // is disabled on the account.
            _checkboxsmile.Checked = (_account != null) ? !_account.GuiEmojiReplaceDisabled : false;

            _checkboxsmile.OnChecked += Checkboxsmile_Checked;
            _checkboxsmile.OnUnChecked += Checkboxsmile_UnChecked;
        }

        private void disposeCheckboxSmile()
        {
            if(_checkboxsmile != null)
            {
                _checkboxsmile.OnChecked -= Checkboxsmile_Checked;
                _checkboxsmile.OnUnChecked -= Checkboxsmile_UnChecked;

                _checkboxsmile.Dispose();
                _checkboxsmile = null;
            }                  
        }

        /// <summary>
        /// Does nothing when _account is not set. The change is stored through the account manager, and the shown
        /// messages are refreshed so that replacement is applied or removed at once.
        /// </summary>
        private void Checkboxsmile_Checked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            if (_account == null)
                return;
            _account.GuiEmojiReplaceDisabled = false;
            OzChatAccountManager.Instance.UpdateItem(_account);
            if (_chatMessagesOnGUI != null)
            {
                _chatMessagesOnGUI.Refresh();
            }
        }

        /// <summary>
        /// Mirror of the checked handler: it sets the disabled flag to true, saves it and refreshes
        /// the messages.
        /// </summary>
        private void Checkboxsmile_UnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            if (_account == null)
                return;
            _account.GuiEmojiReplaceDisabled = true;
            OzChatAccountManager.Instance.UpdateItem(_account);
            if (_chatMessagesOnGUI != null)
            {
                _chatMessagesOnGUI.Refresh();
            }
        }

        public bool ReadyToSendMessage(OzHttpRequestParams httpReqParams)
        {
            // Always true, so this provider never holds back a message.
            return true;
        }

        public void CallOnMessageSendRequested(OzHttpRequestParams httpReqParams)
        {

        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                disposeCheckboxSmile();

                base.Dispose();
            }
        }
    }
}
