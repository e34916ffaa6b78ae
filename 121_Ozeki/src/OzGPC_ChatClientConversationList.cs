using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The conversations a chat user takes part in (on this station), one row each. A click on a
    /// row raises OnConversationSelected; a group's row has a context menu (rename, invite
    /// friends) whose choice raises OnContextMenuItemSelected, and
    /// CreateDialogForContextMenuOption gives the dialog of that choice.
    /// </summary>
    public class OzGPC_ChatClientConversationList : OzGPC_List
    {
        public const string Option_Rename = "Rename group";
        public const string Option_InviteFriends = "Invite friends";
        private const string Class_Active = "activeConversation";

        private readonly OzFriend _myself;
        private readonly Dictionary<string, OzGPC> _rows = new Dictionary<string, OzGPC>();

        public event EventHandler<OzEventArgs<OzAjaxUpdateArgs, OzConversation>> OnConversationSelected;
        public event EventHandler<OzEventArgs<OzAjaxUpdateArgs, string, OzConversation>> OnContextMenuItemSelected;

        public OzGPC_ChatClientConversationList(OzFriend myself)
        {
            _myself = myself;
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            AddClass("chatConversationList");

            foreach (OzConversation conv in OzConversationManagerLocal.Instance.FindConversationsOf(_myself))
            {
                OzGPC row = createRow(conv);
                _rows[conv.ID] = row;
                Add(row);
            }
        }

        private OzGPC createRow(OzConversation conv)
        {
            var label = new OzGPC_ConversationLabel(_myself, conv);
            label.JS.InitScript(OzScriptType.OnClick);
            label.JS.OnClick += (sender, e) =>
                OnConversationSelected.Raise(this, new OzEventArgs<OzAjaxUpdateArgs, OzConversation>(e, conv));

            if (!conv.IsGroup)
                return label;

            var menu = new OzGPC_ContextMenu(label.ID);
            addMenuItem(menu, Option_Rename, conv);
            addMenuItem(menu, Option_InviteFriends, conv);
            return new OzGPC_ContextMenuList(label, menu);
        }

        private void addMenuItem(OzGPC_ContextMenu menu, string option, OzConversation conv)
        {
            OzGPC_ContextMenuItem item = menu.AddMenuItem(option);
            // The menu item closes the menu in the browser and reports the click here.
            item.JS.Script.OnClick.Function.SendDefault = true;
            item.JS.OnClick += (sender, e) =>
                OnContextMenuItemSelected.Raise(this, new OzEventArgs<OzAjaxUpdateArgs, string, OzConversation>(e, option, conv));
        }

        /// <summary>
        /// Marks the row of the conversation as the active one.
        /// </summary>
        public void SetActiveConversation(OzConversation conv)
        {
            foreach (var pair in _rows)
            {
                bool active = conv != null && pair.Key == conv.ID;
                if (active == pair.Value.HasClass(Class_Active))
                    continue;
                if (active)
                    pair.Value.AddClass(Class_Active);
                else
                    pair.Value.RemoveClass(Class_Active);
                pair.Value.Refresh();
            }
        }

        /// <summary>
        /// The dialog of a context menu choice for the account's group conversation; null for a
        /// choice it does not know.
        /// </summary>
        public static OzGPC_Dialog CreateDialogForContextMenuOption(OzChatAccount account, string option, OzConversation conv)
        {
            switch (option)
            {
                case Option_Rename:
                    return new OzGPC_ChatClientDialog_GroupEditName(account, conv);
                case Option_InviteFriends:
                    return new OzGPC_ChatClientDialog_GroupInviteFriends(account, conv);
                default:
                    return null;
            }
        }
    }
}
