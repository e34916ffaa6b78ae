/*
 * Runs a chat bot that manages chat groups through '#' commands. In hands each delivery to
 * dispatch, which takes the first word as a keyword and routes it to a handler that builds a reply
 * string; the reply is then sent back to the sender. Unknown keywords go to the currently selected
 * group, if there is one. Create, delete and select are limited to the stored admin and to groups
 * in the sender's own domain. These three share the _selectedGroup field: create and select set
 * it, and delete clears it. New friends get a welcome chosen by the same admin test.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Chat master")]
    [OzA_Description("Create and remove chat groups using chat messages. This is a great chat service for system administrators.",
                     DescriptionTitle = "Community", Order = 160)]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("OzIcon_business_and_people/003-choose.svg")]
    [DataContract(Name = "OzChatMaster", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Chat master", DescriptionLabel = "Create a chat master to make group creation easy.")]
    public class OzChatMaster : OzChatBot
    {
        /// <summary>
        /// Cached account power; its Account sends every reply, so CreatePowers must run before In
        /// or the friend-added handler.
        /// </summary>
        OzPowerAccount powerAccount;
        /// <summary>
        /// Group that unrecognized keywords are passed to; it is null until a create or select
        /// succeeds and is reset when that group is deleted.
        /// </summary>
        OzChatGroup _selectedGroup;

        [OzA_ComboOption]
        [OzA_Merge(Type = OzA_Merge.MergeType.MergeEmpty)]
        [OzA_Validator(typeof(OzValidator_ConnectionDuplication))]
        [OzA_Form("Username", GroupBox = "Identification", Order = 2, Label = "Name", CSSStyle = "width: 100%",
            Type = typeof(OzGPC_TextBox),
            Description="Please enter a name for the chat master. The chat master is a chat bot, who can be contacted in chat to create chat groups.",
            Popup="Add a domain name to make it visible in your domain. e.g. use the '@mycompany.com' postfix. ",
            Below="e.g. chatmaster@mydomain.com",
            TabPage="General")]
        public override string EmailAddress
        {
            get
            {
                var a = base.EmailAddress;
                // The base value '@localhost' is reported as empty so the Name field starts blank;
                // any other value, and every set, passes through unchanged.
                if (a == "@localhost")
                    return "";
                return a;
            }
            set
            {
                base.EmailAddress = value;
            }
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Done when a command was handled, Ignored for non-commands and for keywords that
            // nothing handled.
            if (dispatch(task))
                return OzProcResult.Done;
            return OzProcResult.Ignored;
        }

        bool dispatch(OzMessageDeliveryTask task)
        {
            string text = task.Message.Text;
            // ignore non commands
            if (text.StartsWith("#") == false)
                return false;

            var friend = new OzFriend(task.Message.FromConnection, task.Message.FromAddress, task.Message.FromStation);

            // get first word
            var keyword = Regex.Match(text, @"\b[@A-Za-z]+\b", RegexOptions.Singleline).Value.ToLowerInvariant();

            // The keyword is the first run of letters or '@' between word boundaries, lowercased;
            // '#' is not in the class, so '#Create team' yields 'create', and a bare '#' yields an
            // empty string that falls to default.
            string response = null;
            switch (keyword)
            {
                case "help":
                    response = returnResponse_Help(text, friend);
                    break;
                case "groups":
                    response = returnResponse_Groups(text, friend);
                    break;
                case "master":
                    response = returnResponse_Master(text, friend);
                    break;
                case "create":
                    response = returnResponse_Create(text, friend);
                    break;
                case "select":
                    response = returnResponse_Select(text, friend);
                    break;
                case "delete":
                    response = returnResponse_Delete(text, friend);
                    break;
                default:
                    // Unknown keywords go to the selected group's GetResponse; with no group
                    // selected, or when the group declines, dispatch returns false and In reports
                    // Ignored.
                    if (_selectedGroup != null)
                    {
                        if (!_selectedGroup.GetResponse(keyword, text, friend, out response))
                            return false;
                    }
                    else
                        return false;

                    break;
            }
            // Handlers that return null or an empty string send nothing, but the command still
            // counts as handled.
            if (!string.IsNullOrEmpty(response))
                powerAccount.Account.SendChatMessage(friend, response, null, null);

            return true;
        }

        /// <summary>
        /// Replies with whatever value is stored under 'admin' for the sender's connection ID, with
        /// no admin check, so any sender may ask.
        /// </summary>
        private string returnResponse_Master(string text, OzFriend sender)
        {
            var admin = this.PowerHost.GetPower<OzPowerAccount>().Load("admin", sender.ConnectionID);
            var sb = new StringBuilder();
            sb.AppendLine("Master:");
            sb.AppendLine("• " + admin);
            return sb.ToString();
        }

        private bool isAdmin(OzFriend sender)
        {
            // Admin means the value loaded under 'admin' equals the sender's connection ID
            // exactly; the command handlers repeat this same test inline.
            if (this.PowerHost.GetPower<OzPowerAccount>().Load("admin", sender.ConnectionID) == sender.ConnectionID)
                return true;
            return false;
        }

        private string returnResponse_Select(string text, OzFriend sender)
        {
            var admin = this.PowerHost.GetPower<OzPowerAccount>().Load("admin", sender.ConnectionID);

            if (admin != sender.ConnectionID)
                return "You cannot select a group. You are not an admin.";
            // '#select' and '@select' have the same length, so the offset fits either prefix; with
            // no name after it, the reply reports the current selection instead of changing it.
            if (text.Length <= "@select ".Length)
                if (_selectedGroup == null)
                    return "No group was selected. You did not provide a valid group name.";
                else
                    return "Selected: " + _selectedGroup.ID;

            // Example: '#select team' gives connID 'team'.
            var connID = text.Substring("@select ".Length).Trim();
            if (connID.Length == 0)
                return "No group was delted. You did not provide a group name.";

            string username, domain;
            CyneTraStrings.GetUsernameAndDomain(connID, out username, out domain);
            if (string.IsNullOrEmpty(domain))
            {
                string usernameMine, domainMine;
                CyneTraStrings.GetUsernameAndDomain(sender.ConnectionID, out usernameMine, out domainMine);
                if (domain != "localhost")
                {
                    domain = domainMine;
                    connID = connID + "@" + domain;
                }
            }
            if (string.IsNullOrEmpty(domain))
            {
                return "No group was selected. Please include a domain name in the group name. e.g.: mygroup@mydomain.com";
            }
            else
            {
                // Groups may only be selected within the sender's own domain.
                if (sender.Domain != domain)
                {
                    return "No group was selected. You are only allowed to select groups in your own domain. e.g.: mygroup@" + domain;
                }
                else
                {
                    // The group must already be registered with the connection manager under the
                    // completed name.
                    if (!OzConnectionManager.Instance.ContainsKey(connID))
                        return "A group with this name doest not exists " + connID;
                    else
                    {
                        _selectedGroup = OzConnectionManager.Instance[connID] as OzChatGroup;
                        return "Selected: " + connID;
                    }
                }
            }
        }

        /// <summary>
        /// Every sender sees the three basic commands; the group management lines are added only
        /// for the admin.
        /// </summary>
        private string returnResponse_Help(string text, OzFriend sender)
        {
            var imAdmin = this.PowerHost.GetPower<OzPowerAccount>().Load("admin", sender.ConnectionID) == sender.ConnectionID;

            var sb = new StringBuilder();
            sb.AppendLine("#master - find out who is the chat master");
            sb.AppendLine("#help - print this help");
            sb.AppendLine("#groups - list groups");
            if (imAdmin)
            {
                sb.AppendLine("#create group@domain.com - create a group");
                sb.AppendLine("#delete group@domain.com - delete a group");
                sb.AppendLine("#select group@domain.com - select a group");
                sb.AppendLine("#admin - find out who is admin in the selected group");
                sb.AppendLine("#invite user@domain.com - invite a member into the selected group");
                sb.AppendLine("#kick user@domain.com - kick a member out from the selected group");
                sb.AppendLine("#members - list memebers of the selected group");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Applies the same admin check, name parsing and domain completion as select, then removes
        /// an existing chat group.
        /// </summary>
        private string returnResponse_Delete(string text, OzFriend sender)
        {
            var admin = this.PowerHost.GetPower<OzPowerAccount>().Load("admin", sender.ConnectionID);

            if (admin != sender.ConnectionID)
                return "You cannot groups members. You are not an admin.";
            if (text.Length <= "@delete ".Length)
                return "No group was deleted. You did not provide a group name.";

            var connID = text.Substring("@delete ".Length).Trim();
            if (connID.Length == 0)
                return "No group was deleted. You did not provide a group name.";

            string username, domain;
            CyneTraStrings.GetUsernameAndDomain(connID, out username, out domain);
            if (string.IsNullOrEmpty(domain))
            {
                string usernameMine, domainMine;
                CyneTraStrings.GetUsernameAndDomain(sender.ConnectionID, out usernameMine, out domainMine);
                if (domain != "localhost")
                {
                    domain = domainMine;
                    connID = connID + "@" + domain;
                }
            }
            if (string.IsNullOrEmpty(domain))
            {
                return "Nobody was deleted. Please include a domain name in the group name. e.g.: mygroup@mydomain.com";
            }
            else
            {
                if (sender.Domain != domain)
                {
                    return "No group was deleted. You are only allowed to delete groups in your own domain. e.g.: mygroup@" + domain;
                }
                else
                {
                    if (!OzConnectionManager.Instance.ContainsKey(connID))
                        return "No group was deleted. A group with this name does ot exist " + connID;
                    else
                    {
                        // A connection that exists but is not an OzChatGroup is refused rather
                        // than deleted.
                        var targetGroup = OzConnectionManager.Instance[connID] as OzChatGroup;
                        if (targetGroup == null)
                        {
                            return "No group was deleted. This is not a chat group: " + connID;
                        }

                        // The group is deleted and stopped, the selection is dropped if it pointed
                        // at this group, and only then is the group removed from the connection
                        // manager; this order keeps unknown keywords from reaching a removed
                        // group.
                        targetGroup.Delete();
                        targetGroup.Stop();
                        if (_selectedGroup == targetGroup)
                            _selectedGroup = null;
                        OzConnectionManager.Instance.Remove(targetGroup);
                        return "Successfully deleted: " + connID;
                    }
                }
            }
        }

        private string returnResponse_Create(string text, OzFriend sender)
        {
            var admin = this.PowerHost.GetPower<OzPowerAccount>().Load("admin", sender.ConnectionID);

            if (admin != sender.ConnectionID)
                return "You cannot create groups. You are not an admin.";
            if (text.Length <= "@create ".Length)
                return "No group was created. You did not provide a valid group name.";

            var connID = text.Substring("@create ".Length).Trim();
            if (connID.Length == 0)
                return "No group was created. You did not provide a valid group name.";

            string username, domain;
            CyneTraStrings.GetUsernameAndDomain(connID, out username, out domain);
            if (string.IsNullOrEmpty(domain))
            {
                string usernameMine, domainMine;
                CyneTraStrings.GetUsernameAndDomain(sender.ConnectionID, out usernameMine, out domainMine);
                if (domain != "localhost")
                {
                    domain = domainMine;
                    connID = connID + "@" + domain;
                }
            }
            if (string.IsNullOrEmpty(domain))
            {
                return "No group was created. Please include a domain name in the group name. e.g.: mygroup@mydomain.com";
            }
            else
            {
                if (sender.Domain != domain)
                {
                    return "No group was created. You are only allowed to create groups in your own domain. e.g.: mygroup@" + domain;
                }
                else
                {
                    if (OzConnectionManager.Instance.ContainsKey(connID))
                        return "A group with this name already exists " + connID;
                    else
                    {
                        // The new group gets the completed name as its address, is registered with
                        // the connection manager and becomes the selected group at once.
                        var targetCreated = new OzChatGroup();
                        targetCreated.EmailAddress = connID;
                        OzConnectionManager.Instance.Add(targetCreated);
                        this._selectedGroup = targetCreated;
                        return "Successfully created: " + connID;
                    }
                }
            }
        }

        private string returnResponse_Groups(string text, OzFriend sender)
        {
            // Lists every connection that is an OzChatGroup for any sender, then adds a count
            // line; two groups give 'Groups:', two bullet lines and '2 groups listed'.
            var target = OzConnectionManager.Instance.Select().Where(c => c is OzChatGroup).Query();

            if (target.Count == 0)
                return "No groups found.";
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine("Groups:");
                var count = 0;
                foreach (var item in target)
                {
                    sb.AppendLine("• " + (item as OzChatGroup).EmailAddress);
                    count++;
                }
                sb.AppendLine(count + " groups listed");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Raised by the account's OnFriendAdded event subscribed in CreatePowers; each new friend
        /// gets either the admin or the user welcome.
        /// </summary>
        void PowerFriends_OnFriendAdded(object sender, OzEventArgs<OzFriend> e)
        {
            // Send welcme + help for new friend
            var newFriend = e.Item;
            var welcomeMessage = createDefaultWelcomeMessage(newFriend);

            powerAccount.Account.SendChatMessage(newFriend, welcomeMessage, null, null);
        }

        string createDefaultWelcomeMessage(OzFriend friend)
        {
            if (isAdmin(friend))
                return createAdminWelcomeMesage(friend);
            return createUserWelcomeMesage(friend);
        }

        string createAdminWelcomeMesage(OzFriend friend)
        {
            return
                "Welcome, you are the chat master. This means you are able to create and delete chat groups. Send '#help' for more information.";
        }

        string createUserWelcomeMesage(OzFriend friend)
        {
            // Names the stored admin so an ordinary user knows whom to ask.
            var admin = this.PowerHost.GetPower<OzPowerAccount>().Load("admin", friend.ConnectionID);
            return "Welcome, you are not the chat master, so there is not much you can do here. The admin (" + admin + ") can be asked to create or delete groups.";
        }

        /// <summary>
        /// Refuses the desktop access, GUI access and power selector powers; every other power type
        /// may be created.
        /// </summary>
        public override bool CanCreatePower(Type t)
        {
            if (t == typeof(OzPowerDesktopAccess))
                return false;
            if (t == typeof(OzPowerGUIAccess))
                return false;
            if (t == typeof(OzPowerPowerSelector))
                return false;
            return true;
        }

        /// <summary>
        /// Adds the remote friends and event log powers, then caches the account power and
        /// subscribes the welcome handler on its account.
        /// </summary>
        protected override void CreatePowers()
        {
            this.CreatePower(typeof(OzPowerRemoteFriends));
            this.CreatePower(typeof(OzPowerEventLog));
            powerAccount = this.PowerHost.GetPower<OzPowerAccount>();
            powerAccount.Account.OnFriendAdded += new EventHandler<OzEventArgs<OzFriend>>(PowerFriends_OnFriendAdded);
        }

        public override void DisposePowers()
        {
            // A new delegate with the same target and method removes the earlier subscription.
            powerAccount.Account.OnFriendAdded -= new EventHandler<OzEventArgs<OzFriend>>(PowerFriends_OnFriendAdded);
        }

        /// <summary>
        /// Relays a viewed report to every friend of this bot except the one who sent it; the
        /// sender is rebuilt from the report's connection-and-station string and skipped through
        /// Matches.
        /// </summary>
        void pushViewReportToFriends(OzPDU_U2U_ChatMessage_Viewed pdu)
        {
            string fromUname, fromDomain, fromStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out fromUname, out fromDomain, out fromStation);
            OzFriend sender = new OzFriend(fromUname + "@" + fromDomain, pdu.FromAddress, fromStation);
            foreach (var item in OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend))
            {
                if (item.Matches(sender))
                    continue;
                pushViewReportToFriend(pdu, item);
            }
        }

        void pushViewReportToFriend(OzPDU_U2U_ChatMessage_Viewed pdu, OzFriend friend)
        {
            // Each recipient gets a forked copy, so setting its ConversationID leaves the shared
            // report untouched; the ID is built from the recipient and this bot.
            var copyOfPdu = pdu.Fork() as OzPDU_U2U_ChatMessage_Viewed;
            var conversationID = OzConversation.CreateID(new System.Collections.Generic.List<OzFriend>() { friend, this.MySelfAsFriend });
            copyOfPdu.ConversationID = conversationID;
            var availabilities = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(friend)).Query();

            // Sends once per availability entry that matches the friend, addressed as connection
            // '@' station, and passes that entry's RSA public key.
            foreach (var item in availabilities)
            {
                OzChatClient.Instance.MasterSendMessage(this.LogSource, item.RSAPublicKey, this.ID + "@" + OzFeatureMyComputer.StationID, item.ConnectionID + "@" + item.StationID, copyOfPdu);
            }
        }

        /// <summary>
        /// Relays received reports the same way viewed reports are relayed.
        /// </summary>
        void pushRecievedReportToFriends(OzPDU_U2U_ChatMessage_Received pdu)
        {
            string fromUname, fromDomain, fromStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out fromUname, out fromDomain, out fromStation);
            OzFriend sender = new OzFriend(fromUname + "@" + fromDomain, pdu.FromAddress, fromStation);
            foreach (var item in OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend))
            {
                if (item.Matches(sender))
                    continue;
                pushRecieveReportToFriend(pdu, item);
            }
        }

        void pushRecieveReportToFriend(OzPDU_U2U_ChatMessage_Received pdu, OzFriend friend)
        {
            // Forked per recipient for the same reason, so each copy carries its own
            // ConversationID.
            var copyOfPdu = pdu.Fork() as OzPDU_U2U_ChatMessage_Received;
            var conversationID = OzConversation.CreateID(new System.Collections.Generic.List<OzFriend>() { friend, this.MySelfAsFriend });
            copyOfPdu.ConversationID = conversationID;
            var availabilities = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(friend)).Query();

            foreach (var item in availabilities)
            {
                OzChatClient.Instance.MasterSendMessage(this.LogSource, item.RSAPublicKey, this.ID + "@" + OzFeatureMyComputer.StationID, item.ConnectionID + "@" + item.StationID, copyOfPdu);
            }
        }
    }
}
