/*
 * Runs a chat group as a chat bot account. Each ordinary chat message sent to the group is
 * forwarded to every other friend of the group. Messages starting with '#' are parsed as commands
 * and answered only to their sender. The first friend to join is stored as admin through the
 * account power, and admin-only commands handle invitations, kicks, clearing and the privacy flag.
 * A private group admits and forwards only entries in a persistent member list, while a public
 * group keeps a trimmed history that is replayed to each newcomer. CreatePowers must run first,
 * because it fetches the account power and subscribes the handlers.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using Ozeki.A;

    /// <summary>
    /// A group bot whose members are the friends of its own account. Incoming messages enter
    /// through In, and joins enter through the OnFriendAdded handler. Admin rights, the privacy
    /// flag and the welcome text are stored as keyed values, so every check reads them fresh
    /// instead of caching them in fields.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Chat group")]
    [OzA_FormHeader(DescriptionTitle = "Chat group", DescriptionLabel = "Create a chat group to host meetings.")]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("OzIcon_business_and_people/035-customer.svg")]
    [OzA_Description("Create a chat groop with multiple participants. If a message is sent to a group, all memebers will receive it.", DescriptionTitle = "Community", Order = 150)]
    [DataContract(Namespace = "Ozeki", Name = "OzChatGroup")]
    public class OzChatGroup : OzChatBot, IOzUpdateNotification, IOzTabpageProvider
    {
        public OzChatGroup()
            : base()
        { }

        /// <summary>
        /// PowerData key for the privacy flag. Only the exact value "true" makes the group private,
        /// so a missing key or any other text leaves it public.
        /// </summary>
        const string privacyVar = "ChatGroup.PrivateGroup";

        /// <summary>
        /// Each update throws away the cached private-member manager and builds a new one. The new
        /// manager is made persistent under a path that contains this.ID, so it reflects the item's
        /// current identity.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Resetting the flag first is what lets createPrivateMembershipManager run again;
            // without it the guard would return at once.
            _createdPrivateMembershipManager = false;
            createPrivateMembershipManager();
            return base.HandleOnUpdated(type);
        }

        #region Clear
        /// <summary>
        /// Admin-only command that wipes the stored history and each member's conversation, then
        /// greets every member again. Because friends exist whenever the loop runs, friendCount()
        /// is non-zero inside it, so createWelcomeMessage takes the ordinary-member branch and does
        /// not reassign the admin.
        /// </summary>
        private string returnResponse_Clear(string text, OzFriend sender)
        {
            // The sender counts as admin only when Load returns exactly the sender's connection
            // ID. Every admin check in this class uses the same comparison.
            if (powerAccount.Load("admin", sender.ConnectionID) != sender.ConnectionID)
                return "You cannot clear this conversation. You are not an admin.";

            // History is cleared before conversations are reset, so a friend who joins during the
            // loop is not sent the old messages.
            History.Clear();

            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);
            int c = 0;
            foreach (var f in friends)
            {
                powerAccount.Account.ClearConversation(f);

                //Send the 'welcome' message again
                powerAccount.Account.SendChatMessage(f, createWelcomeMessage(f));

                c++;
            }

            return "Successfully cleared the conversation.";
        }
        #endregion Clear

        #region OzPrivateMember

        /// <summary>
        /// Reads the privacy flag from PowerData on each call, so a #private change takes effect
        /// for the next message or join without any cached state.
        /// </summary>
        private bool IsPrivate()
        {
            string val;
            if (base.PowerHost.PowerData.TryGetValue(privacyVar, out val) && val == "true")
                return true;

            return false;
        }
        
        /// <summary>
        /// Persistent list of invited members, used only while the group is private. Each entry's
        /// Name is a key of the form user@domain@station for localhost, or user@domain@% otherwise.
        /// </summary>
        OzItemManager<OzPrivateMember> _privateMembers;
        /// <summary>
        /// Guard flag so the manager is built at most once between updates.
        /// </summary>
        bool _createdPrivateMembershipManager = false;
        private void createPrivateMembershipManager()
        {
            // Keeps repeated calls from replacing a loaded manager and its persistent binding.
            if (_createdPrivateMembershipManager)
                return;
            _createdPrivateMembershipManager = true;

            _privateMembers = new OzItemManager<OzPrivateMember>();
            _privateMembers.MakePersistent(new string[] {
                "Communication", "ConnectionDetails",
                "ChatGroup", this.ID, "PrivateMembers", "members" });
        }

        /// <summary>
        /// Runs when a friend is added. Public groups accept everyone. In a private group the
        /// friend must match a stored member by both key and address, or else the friend is told
        /// the group is private and the friendship is removed. Example: alice@localhost on station
        /// PC1 with no address looks up Name "alice@localhost@PC1" and Address null.
        /// </summary>
        private bool isFrendshipAllowedInPrivateGroup(OzFriend friend)
        {
            if (!IsPrivate()) return true;

            // Localhost accounts are bound to a station, while accounts on any other domain use %
            // so that any station matches.
            string connectionID = friend.ConnectionID + "@" + (CyneTraStrings.GetDomain(friend.ConnectionID) == "localhost" ? friend.StationID : "%");
            string address = friend.Address;
            // Address is normalised to null when it repeats the connection ID or is empty,
            // matching how registerAsPrivateMember stores entries. Without this, the equality test
            // against x.Address would miss.
            if (address == friend.ConnectionID) address = null;
            if (address == "") address = null;

            var l = _privateMembers.Select().Where(x => x.Name == connectionID && x.Address == address).Query();
            if (l.Count > 0)
                return true;

            //Not allowed
            powerAccount.Account.SendChatMessage(friend, "This is a private group. You must be invited to participate");
            OzFriendshipManagerOfClient.Instance.RemoveFriendship(friend, powerAccount.Account.ToFriend());
            return false;
        }

        /// <summary>
        /// Returns true when a message must be dropped. Public groups and the stored admin always
        /// pass. Other senders are matched against the member list with the same key and address
        /// rules used for joins, and a rejected sender receives a notice.
        /// </summary>
        private bool isPrivateGroup_MessageNotAllowed(OzMessageDeliveryTask task)
        {
            if (!IsPrivate()) return false; //Message ok

            if (powerAccount.Load("admin", task.Message.FromConnection) == task.Message.FromConnection)
                return false; //Admin can use the group.

            string connectionID = task.Message.FromConnection;
            string address = task.Message.FromAddress;
            if (address == task.Message.FromConnection) address = null;
            if (address == "") address = null;

            string un, dom;
            // Only the domain is used here. It decides whether the station or % is appended to
            // FromConnection.
            CyneTraStrings.GetUsernameAndDomain(task.Message.FromConnection, out un, out dom);
            connectionID = task.Message.FromConnection;
            if (dom == "localhost")
                connectionID = connectionID + "@" + task.Message.FromStation;
            else
                connectionID = connectionID + "@" + "%";

            var l = _privateMembers.Select().Where(x => x.Name == connectionID && x.Address == address).Query();
            if (l.Count <= 0) //Not allowed user
            {
                // The notice is addressed to the exact connection, address and station the message
                // came from.
                OzFriend f = new OzFriend(task.Message.FromConnection, task.Message.FromAddress, task.Message.FromStation);
                powerAccount.Account.SendChatMessage(f, "This is a private group, you were not invited. You cannot send messages to this group.");
                return true;
            }

            return false; //Message is ok
        }

        private void registerAsPrivateMember(string un, string dom, string station, string address)
        {
            string connectionID = un + "@" + dom;
            if (dom == "localhost")
                connectionID = connectionID + "@" + station;
            else
                connectionID = connectionID + "@" + "%";
            if (address == "") address = null;
            // Compared after the station suffix is added. An address equal to the full key is
            // therefore treated as no address.
            if (connectionID == address) address = null;

            var l = _privateMembers.Select().Where(x => x.Name == connectionID && x.Address == address).Query();
            if (l.Count > 0) return;

            OzPrivateMember m = new OzPrivateMember();
            m.Name = connectionID;
            m.Address = address;
            _privateMembers.Add(m);
        }
        /// <summary>
        /// Builds the same key and address as registerAsPrivateMember and removes every matching
        /// entry. When nothing matches, an empty set is passed to Remove.
        /// </summary>
        private void unregisterAsPrivateMember(string un, string dom, string station, string address)
        {
            string connectionID = un + "@" + dom;
            if (dom == "localhost")
                connectionID = connectionID + "@" + station;
            else
                connectionID = connectionID + "@" + "%";

            if (address == "") address = null;
            if (connectionID == address) address = null;

            var l = _privateMembers.Select().Where(x => x.Name == connectionID && x.Address == address).Query();
            _privateMembers.Remove(l, true);
        }


        #endregion OzPrivateMember

        #region Private
        /// <summary>
        /// Admin-only. "#private" reports the current state, and "#private on" or "#private off"
        /// rewrites the flag and notifies the connection manager. Any other text after the command,
        /// such as "#private yes", returns the invalid-setting reply.
        /// </summary>
        private string returnResponse_Private(string text, OzFriend sender)
        {
            if (powerAccount.Load("admin", sender.ConnectionID) != sender.ConnectionID)
                return "You cannot set group privacy. You are not an admin.";

            // Exact string comparisons, so extra spaces or different casing fall through to the
            // invalid-setting reply.
            if (text == "#private")
            {
                if (IsPrivate()) return "This group is private";
                else return "This group is public";
            }

            if (text == "#private on")
            {
                // The update lambda ignores the old value, so the key ends up "true" whether or
                // not it existed before.
                base.PowerHost.PowerData.AddOrUpdate(privacyVar, "true", (key, val) => { return "true"; });
                OzConnectionManager.Instance.UpdateItem(this);

                // cleanHistory removes only entries older than two days and runs at most once an
                // hour, so it trims the history but need not empty it. From now on addToHistory
                // stops storing messages.
                cleanHistory();
                return "This group is now private. Private groups dont have message history.";
            }

            if (text == "#private off")
            {
                base.PowerHost.PowerData.AddOrUpdate(privacyVar, "false", (key, val) => { return "false"; });
                OzConnectionManager.Instance.UpdateItem(this);
                return "This group is now public";
            }

            return "Invalid setting for privacy";
        }
        #endregion Private

        #region Items

        /// <summary>
        /// Extends the base tab list with a Members tab, which is shown only for private groups.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> tabs = base.GetTabs(r);

            addTabpagePrivateMembers(tabs);
            return tabs;
        }

        private void addTabpagePrivateMembers(List<OzProvidedTabPage> tabPages)
        {
            if (!IsPrivate()) return;

            // The tab hosts the admin view of the private-member manager, so members can be edited
            // from the GUI as well as with #inv and #kick.
            OzGPC o = _privateMembers.Admin();
            OzProvidedTabPage t = new OzProvidedTabPage("Members", o, "events.svg",
                OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);

            tabPages.Add(t);
        }
        #endregion Items


        /// <summary>
        /// Stores the "Clear" marker, which createWelcomeMessage turns into no welcome at all.
        /// Setting the message to the literal text Clear through WelcomeMessageSet has the same
        /// effect.
        /// </summary>
        public void WelcomeMessageClear()
        {
            base.PowerHost.PowerData.AddOrUpdate("ChatGroup.WelcomeMessage", "Clear", (key, value) => { return "Clear"; });
            OzConnectionManager.Instance.UpdateItem(this);
        }

        public void WelcomeMessageSet(string message)
        {
            base.PowerHost.PowerData.AddOrUpdate("ChatGroup.WelcomeMessage", message, (key, value) => { return message; });
            OzConnectionManager.Instance.UpdateItem(this);
        }


        /// <summary>
        /// Returns null when no custom welcome has been stored.
        /// </summary>
        private string GetWelcomeMessage()
        {
            string val;
            base.PowerHost.PowerData.TryGetValue("ChatGroup.WelcomeMessage", out val);
            return val;
        }

        /// <summary>
        /// Picks the welcome text for a friend. When the group has no friends at that moment, the
        /// admin text is chosen, and creating it also saves that friend as admin. That save happens
        /// even when a custom message then replaces the text. An empty stored value keeps the
        /// default, "Clear" yields null, and any other value is sent as is.
        /// </summary>
        private string createWelcomeMessage(OzFriend friend)
        {
            string text;
            if (friendCount() == 0)
                text = createAdminWelcomeMesage(friend);
            else
                text = createUserWelcomeMesage();

            string customMessage = GetWelcomeMessage();
            if (string.IsNullOrEmpty(customMessage)) //Use the default welcome message
                return text;

            if (customMessage == "Clear") //The welcome message was cleared.
                return null;

            //Use the custom welcome message
            return customMessage;
        }


        private string createAdminWelcomeMesage(OzFriend friend)
        {
            // This line is the only place in this class that assigns the admin.
            powerAccount.Save("admin", friend.ConnectionID);
            return "Welcome to this chat group. As you are the first member, you are the admin user. This means, you can add or remove members and set group properties. Send '#help' for available commands.";
        }

        private string createUserWelcomeMesage()
        {
            return "Welcome to the group. Send '#help' for available commands.";
        }

        private int friendCount()
        {
            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);
            return friends.Count;
        }

        /// <summary>
        /// Forwards a message to every friend except the one that matches the sender. The sender is
        /// built from connection and address only, so the match does not depend on a station.
        /// </summary>
        private void broadCast(OzMessageDeliveryTask task)
        {
            OzFriend a = this.MySelfAsFriend;

            OzFriend sender = new OzFriend(task.Message.FromConnection, task.Message.FromAddress);

            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(a);
            foreach (var f in friends)
            {
                if (f.Matches(sender)) continue; //Don't send message to original sender!
                sendMessageToFriend(task, sender, f);
            }
        }

        /// <summary>
        /// Sends a copy of the message to one friend. The copy is re-addressed to that friend and
        /// shown as coming from the group itself, with an empty address. The real author travels in
        /// the FromConnection, FromAddress and optional FromName tags. Forking keeps the stored
        /// history entry unchanged when it is replayed.
        /// </summary>
        private void sendMessageToFriend(OzMessageDeliveryTask task, OzFriend sender, OzFriend to)
        {
            OzMessage newMessage = task.Message.M.Fork() as OzMessage;

            newMessage.ToConnection = to.ConnectionID;
            newMessage.ToStation = to.StationID;
            newMessage.ToAddress = to.Address;

            newMessage.FromConnection = this.ID;
            newMessage.FromAddress = "";

            newMessage.Tags.AddTag("FromConnection", task.Message.FromConnection);
            newMessage.Tags.AddTag("FromAddress", task.Message.FromAddress);
            if (!string.IsNullOrEmpty(sender.Name)) newMessage.Tags.AddTag("FromName", sender.Name);

            powerAccount.Account.SendChatMessage(newMessage);

        }

        private void messageReceivedEvent(OzMessageDeliveryTask task, List<OzFriend> friends)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Chat message received from " + task.Message.ToStringFromConnectionAndAddress() + ", forwarded to " + friends.Count.ToString() + " members");
        }


        /// <summary>
        /// Entry point for each incoming chat message, and it always reports Success. Commands are
        /// handled before the privacy check, so a recognised command is answered even for a sender
        /// who is not a private member. Only messages that pass both steps are stored and
        /// forwarded.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "==>", task.Message.FromConnection + ":" + task.Message.Text);

            if (dispatch(task))
                return OzProcResult.Success;

            if (isPrivateGroup_MessageNotAllowed(task))
                return OzProcResult.Success;

            addToHistory(task);
            broadCast(task);
            return OzProcResult.Success;
        }

        /// <summary>
        /// Returns true when the text is a known '#' command and has been answered. Unknown '#'
        /// words return false, so they are forwarded like ordinary chat. Example: "#Private on"
        /// gives firstWord "private", because the regex takes the first run of letters or @ and the
        /// result is lowercased.
        /// </summary>
        private bool dispatch(OzMessageDeliveryTask task)
        {
            if (task.Message.Text.StartsWith("#") == false) return false;

            OzFriend sender = new OzFriend(task.Message.FromConnection, task.Message.FromAddress, task.Message.FromStation);

            string firstWord = Regex.Match(task.Message.Text, @"\b[@A-Za-z]+\b", RegexOptions.Singleline).Value.ToLowerInvariant();

            string resp;
            if (GetResponse(firstWord, task.Message.Text, sender, out resp) == false)
                return false;

            // Commands that return an empty or null reply are still consumed; nothing is sent
            // back.
            if (!string.IsNullOrEmpty(resp))
            {
                OzLogger.Log(LogSource, LogLevel.Information, "<==", sender + ":" + resp);
                powerAccount.Account.SendChatMessage(sender, resp);
            }

            return true;
        }



        /// <summary>
        /// Maps a lowercased first word to its handler and sets resp to the reply. The return value
        /// only tells whether the word was a known command.
        /// </summary>
        public bool GetResponse(string firstword, string MessageText, OzFriend sender, out string resp)
        {
            resp = null;
            switch (firstword)
            {
                case "help":
                    resp = returnResponse_Help(MessageText, sender);
                    break;
                case "members":
                    resp = returnResponse_Members(MessageText, sender);
                    break;
                case "admin":
                    resp = returnResponse_Admin(MessageText, sender);
                    break;
                case "kick":
                    resp = returnResponse_Kick(MessageText, sender);
                    break;
                case "clear":
                    resp = returnResponse_Clear(MessageText, sender);
                    break;
                case "private":
                    resp = returnResponse_Private(MessageText, sender);
                    break;
                case "inv":
                    resp = returnResponse_Invite(MessageText, sender);
                    break;

                default: return false;
            }
            return true;
        }



        private string returnResponse_Invite(string text, OzFriend sender)
        {
            if (powerAccount.Load("admin", sender.ConnectionID) != sender.ConnectionID)
                return "You cannot invite members. You are not an admin.";

            // "#inv ".Length is 5, so "#inv" and "#inv " stop here, and "#inv   " is caught by the
            // trimmed check below.
            if (text.Length <= "#inv ".Length)
                return "Nobody was invited. You did not provide the member id.";

            string member = text.Substring("#inv ".Length).Trim();
            if (member.Length == 0)
                return "Nobody was invited. You did not provide the member id.";

            string un, dom, station, address;
            bool isStar;
            CyneTraStrings.GetUsernameAndDomainAndStationAndAddress(member, out un, out dom, out station, out address, out isStar);

            string myun, domn;
            CyneTraStrings.GetUsernameAndDomain(sender.ConnectionID, out myun, out domn);

            if (string.IsNullOrEmpty(dom)) dom = domn;
            if (string.IsNullOrEmpty(station)) if (dom == "localhost") station = OzFeatureMyComputer.StationID;

            // The member entry is written before the duplicate and self checks below, so it exists
            // even when those checks return early.
            registerAsPrivateMember(un, dom, station, address);
            OzFriend newFriend = new OzFriend(un + "@" + dom, address);
            newFriend.StationID = station;

            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);
            foreach (var f in friends)
            {
                if (f.Matches(newFriend))
                    return "This friend is already a member: " + member;
            }
            if (newFriend.ConnectionID == this.ID)
                return "You cannot add the group to be a member of itself.";

            // Rejects any target whose connection is a chat bot, and groups count as chat bots.
            if (OzConnectionManager.Instance.ContainsKey(newFriend.ConnectionID))
                if (OzConnectionManager.Instance[newFriend.ConnectionID] is OzChatBot)
                    return "You cannot add a group or a chat bot to a group.";

            OzFriend friendToBeAdded = new OzFriend(un + "@" + dom, address, station);
            powerAccount.Account.SendFriendshipRequest(friendToBeAdded);

            return "Successfully invited: " + member;
        }

        private string returnResponse_Kick(string text, OzFriend sender)
        {
            if (powerAccount.Load("admin", sender.ConnectionID) != sender.ConnectionID)
                return "You cannot kick members out. You are not an admin.";

            if (text.Length <= "#kick ".Length)
                return "Nobody was kicked out. You did not provide the member id. Use #members to list the current members.";

            string member = text.Substring("#kick ".Length).Trim();
            if (member.Length == 0)
                return "Nobody was kicked out. You did not provide the member id. Use #members to list the current members.";

            string un, dom, station, address;
            bool isStar;
            CyneTraStrings.GetUsernameAndDomainAndStationAndAddress(member, out un, out dom, out station, out address, out isStar);

            if (string.IsNullOrEmpty(dom))
            {
                string myun, domn;
                CyneTraStrings.GetUsernameAndDomain(sender.ConnectionID, out myun, out domn);

                if (dom != "localhost")
                {
                    dom = domn;
                    member = member + "@" + dom;
                }
            }
            // Checked again because the sender's own domain may be empty as well.
            if (string.IsNullOrEmpty(dom))
                return "Nobody was kicked out. Please include a domain name in the group name. e.g.: mygroup@mydomain.com";

            unregisterAsPrivateMember(un, dom, station, address);

            OzFriend friendToBeRemoved = new OzFriend(member);

            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);
            int c = 0;
            foreach (var f in friends)
            {

                if (f.Matches(friendToBeRemoved))
                {
                    powerAccount.Account.ClearConversation(friendToBeRemoved);

                    powerAccount.Account.SendChatMessage(f, "You have been kicked out from this group.");
                    OzFriendshipManagerOfClient.Instance.RemoveFriendship(f, powerAccount.Account.ToFriend());

                    c++;
                }
            }

            // The count of matching friends decides the reply. A kick that matched nobody still
            // removes any private-member entry.
            if (c == 0) return "Nobody was kicked out. '" + member + "' was not found.";
            return "Successfully kicked out: " + member;
        }

        /// <summary>
        /// Looks up the stored admin with the sender's ID as the second argument to Load and prints
        /// the result under a heading. Any member may use it.
        /// </summary>
        private string returnResponse_Admin(string text, OzFriend sender)
        {
            string adminFriend = powerAccount.Load("admin", sender.ConnectionID);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Group admin:");
            sb.AppendLine("• " + adminFriend);

            return sb.ToString();
        }

        /// <summary>
        /// Lists each distinct connection ID with its optional address once, sorted. The count
        /// reports distinct IDs rather than raw friendships.
        /// </summary>
        private string returnResponse_Members(string text, OzFriend sender)
        {
            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);

            List<string> memberIDs = new List<string>();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Group members:");
            int memberCount = 0;
            foreach (var f in friends)
            {
                string s = f.GetConnectionIDWithOptionalAddress();
                if (memberIDs.Contains(s)) continue;
                memberIDs.Add(s);
                memberCount++;
            }
            memberIDs.Sort();
            foreach (string s in memberIDs)
                sb.AppendLine("• " + s);

            sb.AppendLine(memberCount.ToString() + " members listed");

            return sb.ToString();
        }

        /// <summary>
        /// Closes the group: each friend's conversation is cleared, the friend is notified and the
        /// friendship is removed, and then the stored history is emptied.
        /// </summary>
        public void Delete()
        {
            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);

            foreach (var f in friends)
            {
                deleteFriend(f);
            }

            deleteHistory();
        }

        private void deleteFriend(OzFriend f)
        {
            powerAccount.Account.ClearConversation(f);
            powerAccount.Account.SendChatMessage(f, "This chat group is closed.");
            OzFriendshipManagerOfClient.Instance.RemoveFriendship(f, powerAccount.Account.ToFriend());
        }

        
        #region Power Friends
        /// <summary>
        /// Account power fetched in CreatePowers. Every send, friendship change and admin lookup in
        /// this class goes through it, so it must be set before any handler or command runs.
        /// </summary>
        private OzPowerAccount powerAccount;
        #endregion Power Friends

        /// <summary>
        /// Join handler. Order matters: self-friendships and uninvited friends are rejected first,
        /// and only accepted friends get the history replay followed by the welcome.
        /// </summary>
        private void PowerFriends_OnFriendAdded(object sender, OzEventArgs<OzFriend> e)
        {
            if (invalidFriendship(e.Item)) return;
            if (!isFrendshipAllowedInPrivateGroup(e.Item)) return;

            pushHistoryToFriend(e.Item);
            pushWelcomeMessageToFriend(e.Item);
        }

        /// <summary>
        /// A friendship whose connection is the group's own ID is removed and reported as invalid.
        /// </summary>
        private bool invalidFriendship(OzFriend f)
        {
            if (f.ConnectionID != this.ID) return false;

            OzFriendshipManagerOfClient.Instance.RemoveFriendship(f, powerAccount.Account.ToFriend());
            return true;
        }

        /// <summary>
        /// A null or empty welcome, for example after WelcomeMessageClear, sends nothing.
        /// </summary>
        private void pushWelcomeMessageToFriend(OzFriend friend)
        {
            string text = createWelcomeMessage(friend);
            if(string.IsNullOrEmpty(text))
                return;
            powerAccount.Account.SendChatMessage(friend, text);
        }


        /// <summary>
        /// Every sender sees #admin, #help and #members. The management commands are listed only
        /// when the sender is the stored admin.
        /// </summary>
        private string returnResponse_Help(string text, OzFriend sender)
        {
            bool isAdmin = powerAccount.Load("admin", sender.ConnectionID) == sender.ConnectionID;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#admin - find out who is admin");
            sb.AppendLine("#help - print this help");
            if (isAdmin) sb.AppendLine("#clear");
            if (isAdmin) sb.AppendLine("#inv user@domain.com");
            if (isAdmin) sb.AppendLine("#kick user@domain.com");
            if (isAdmin) sb.AppendLine("#private on");
            if (isAdmin) sb.AppendLine("#private off");
            sb.AppendLine("#members - list members");

            return sb.ToString();
        }


        /// <summary>
        /// Relays a viewed receipt to every member except the one who viewed the message. That
        /// member is rebuilt from FromConnectionAndStation and FromAddress.
        /// </summary>
        private void pushViewReportToFriends(OzPDU_U2U_ChatMessage_Viewed pdu)
        {
            string un, dom, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out un, out dom, out station);
            OzFriend sender = new OzFriend(un + "@" + dom, pdu.FromAddress, station);

            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);
            foreach (var f in friends)
            {
                if (f.Matches(sender)) continue; //Don't send message to original sender!
                pushViewReportToFriend(pdu, f);
            }
        }

        /// <summary>
        /// Each copy gets the conversation ID of the group and that friend, so the receipt lands in
        /// the member's own conversation with the group. The copy is then sent separately to every
        /// availability entry matching the friend, encrypted for that entry's RSA key and addressed
        /// connection@station.
        /// </summary>
        private void pushViewReportToFriend(OzPDU_U2U_ChatMessage_Viewed pdu, OzFriend friend)
        {
            OzPDU_U2U_ChatMessage_Viewed a = pdu.Fork() as OzPDU_U2U_ChatMessage_Viewed;
            string conversationId = OzConversation.CreateID(new List<OzFriend>() { friend, this.MySelfAsFriend });
            a.ConversationID = conversationId;

            var availabilities = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(friend)).Query();
            foreach (OzAvailability f in availabilities)
            {
                OzChatClient.Instance.MasterSendMessage(LogSource, f.RSAPublicKey, this.ID + "@" + OzFeatureMyComputer.StationID, f.ConnectionID + "@" + f.StationID, a);
            }
        }


        /// <summary>
        /// Same relay as pushViewReportToFriends, but for delivery receipts built in
        /// powerAccount_OnChatMessageDelivered.
        /// </summary>
        private void pushRecievedReportToFriends(OzPDU_U2U_ChatMessage_Received pdu)
        {
            string un, dom, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out un, out dom, out station);
            OzFriend sender = new OzFriend(un + "@" + dom, pdu.FromAddress, station);

            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend);
            foreach (var f in friends)
            {
                if (f.Matches(sender)) continue; //Don't send message to original sender!
                pushReceiveReportToFriend(pdu, f);
            }
        }

        /// <summary>
        /// Mirrors pushViewReportToFriend: one forked copy per member with that member's
        /// conversation ID, sent to each matching availability.
        /// </summary>
        private void pushReceiveReportToFriend(OzPDU_U2U_ChatMessage_Received pdu, OzFriend friend)
        {
            OzPDU_U2U_ChatMessage_Received a = pdu.Fork() as OzPDU_U2U_ChatMessage_Received;
            string conversationId = OzConversation.CreateID(new List<OzFriend>() { friend, this.MySelfAsFriend });
            a.ConversationID = conversationId;

            var availabilities = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(friend)).Query();
            foreach (OzAvailability f in availabilities)
            {
                OzChatClient.Instance.MasterSendMessage(LogSource, f.RSAPublicKey, this.ID + "@" + OzFeatureMyComputer.StationID, f.ConnectionID + "@" + f.StationID, a);
            }
        }


        /// <summary>
        /// The host may not create the desktop access, GUI access or power selector powers for a
        /// group; every other power type is allowed.
        /// </summary>
        public override bool CanCreatePower(Type t)
        {
            if (t == typeof(OzPowerDesktopAccess)) return false;
            if (t == typeof(OzPowerGUIAccess)) return false;
            if (t == typeof(OzPowerPowerSelector)) return false;
            return true;
        }
        /// <summary>
        /// Creates the remote friends and event log powers, then fetches the account power and
        /// subscribes to three events. Each subscription is undone in DisposePowers, so running
        /// CreatePowers again without disposing would attach the handlers twice.
        /// </summary>
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerRemoteFriends));
            CreatePower(typeof(OzPowerEventLog));

            powerAccount = PowerHost.GetPower<OzPowerAccount>();
            powerAccount.Account.OnChatMessageDelivered += powerAccount_OnChatMessageDelivered;
            powerAccount.Account.OnChatMessageViewedBy += powerAccount_OnChatMessageViewedBy;
            powerAccount.Account.OnFriendAdded += PowerFriends_OnFriendAdded;

        }
        public override void DisposePowers()
        {
            powerAccount.Account.OnChatMessageDelivered -= powerAccount_OnChatMessageDelivered;
            powerAccount.Account.OnChatMessageViewedBy -= powerAccount_OnChatMessageViewedBy;
            powerAccount.Account.OnFriendAdded -= PowerFriends_OnFriendAdded;
        }


        void powerAccount_OnChatMessageViewedBy(object sender, OzEventArgs<OzPDU_U2U_ChatMessage_Viewed> e)
        {
            pushViewReportToFriends(e.Item);
        }

        /// <summary>
        /// Turns a delivery report for a message the group sent into a received PDU. The receipt
        /// fields come from the report, the addressing fields come from the message, and the
        /// conversation ID comes from the message's "Conversation" tag. The PDU is then relayed to
        /// the other members.
        /// </summary>
        private void powerAccount_OnChatMessageDelivered(object sender, OzEventArgs<OzMessage, OzDeliveryReport> e)
        {
            OzMessage m = e.Item1;
            OzDeliveryReport d = e.Item2;
            OzPDU_U2U_ChatMessage_Received r = new OzPDU_U2U_ChatMessage_Received();
            r.ReceivedByConnection = d.DeliveredToConnection;
            r.ReceivedByAddress = d.DeliveredToAddress;
            r.ReceivedByStation = d.DeliveredToStation;
            r.SetReceivedDate(d.DeliveryDate);
            r.ToConnection = m.ToConnection;
            r.ToAddress = m.ToAddress;
            r.ToStation = m.ToStation;
            r.FromConnection = m.FromConnection;
            r.FromAddress = m.FromAddress;
            r.FromStation = m.FromStation;
            r.MessageID = m.ID;
            r.ConversationID = m.Tags.GetTag("Conversation");

            pushRecievedReportToFriends(r);
        }

        #region Message History
        //Chat history is kept for peeps who join after the fun stuff happened.
        OzItemManager<OzMessageDeliveryTask> History
        {
            // Lazily creates and binds the persistent store on first use, so callers never see
            // null.
            get
            {
                if (_history == null) createHistory();
                return _history;
            }
        }
        /// <summary>
        /// Sets lastCleanup three days back, so the first cleanHistory call is past its one-hour
        /// throttle and runs at once.
        /// </summary>
        private OzItemManager<OzMessageDeliveryTask> createHistory()
        {
            lastCleanup = OzDateTime.Now.AddDays(-3);
            _history = new OzItemManager<OzMessageDeliveryTask>();
            _history.MakePersistent(new string[] {
                "P2P", "P2P_ChatGroups",
                "Dialogs", this.ID, "ChatHistory", "msg_" });
            return _history;
        }

        OzItemManager<OzMessageDeliveryTask> _history;
        private DateTime lastCleanup;

        /// <summary>
        /// Runs at most once per hour. Example: with lastCleanup at 10:00, calls before 11:00
        /// return at once. When it runs, messages whose CreateDate is more than two days old are
        /// removed.
        /// </summary>
        private void cleanHistory()
        {
            if (lastCleanup.AddHours(1) > OzDateTime.Now) return;
            lastCleanup = OzDateTime.Now;

            var toDelete = History.Select().Where(x => x.CreateDate.AddDays(2) < OzDateTime.Now).Query();
            if (toDelete.Count == 0) return;

            History.Remove(toDelete, true);
        }

        private void deleteHistory()
        {
            History.Clear();
        }

        /// <summary>
        /// Private groups store nothing, so newcomers to a private group receive no replay.
        /// </summary>
        private void addToHistory(OzMessageDeliveryTask task)
        {
            if (IsPrivate()) return;

            cleanHistory();
            History.Add(task);
        }

        /// <summary>
        /// Replays the stored messages oldest first to a newly joined friend. Each one goes through
        /// the same readdressing as live forwarding, so it shows the group as sender and the author
        /// in tags.
        /// </summary>
        private void pushHistoryToFriend(OzFriend f)
        {
            int c = 0;

            var messages = History.Select().Query().OrderBy(x => x.CreateDate);
            foreach (var task in messages)
            {
                pushMessageToFriend(task, f);
                c++;
            }
            OzLogger.Log(LogSource, LogLevel.Information, c.ToString() + " messages pushed to " + f.ToString());
        }

        private void pushMessageToFriend(OzMessageDeliveryTask task, OzFriend to)
        {
            OzFriend sender = new OzFriend(task.Message.FromConnection, task.Message.FromAddress);
            sendMessageToFriend(task, sender, to);
        }

        #endregion Message History

    }

    /// <summary>
    /// One invited member of a private group. The inherited visible name holds the key built by
    /// registerAsPrivateMember, and Address holds the optional address, which is null when absent.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzPrivateMember")]
    [OzA_NiceTypeName("Group members")]
    [OzA_Icon("OzP2PUserFriendship.svg")]
    [OzA_FormHeader(DescriptionLabel = "Private members of a group.")]
    public class OzPrivateMember : OzManagedItemWithVisibleName
    {
        /// <summary>
        /// Compared with strict equality during joins and posts, so null and an empty string are
        /// not interchangeable. The code normalises empty addresses to null before storing.
        /// </summary>
        [DataMember]
        [OzA_Form(TabPage = "General", GroupBox = "Type", Label = "Address", Type = typeof(OzGPC_TextBox))]
        [OzA_List("Address", Type = typeof(OzGPC_Label))]
        public string Address { get; set; }
  

    }





    /// <summary>
    /// Configuration for a guest chat user. Its only parameter is the auto-friendship setting,
    /// shown on the General tab.
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzConf_C_ChatGuest")]
    [OzA_FormHeader(DescriptionLabel = "Please enter the setup of the guest chat user.")]
    [OzA_NiceTypeName("OzConf_C_ChatGuest")]
    public class OzConf_C_ChatGuest : OzConf_C
    {
        /// <summary>
        /// Creates the nested setting, so a newly constructed configuration has a form to fill in.
        /// </summary>
        public OzConf_C_ChatGuest()
        {
            AutoFriendship = new OzConf_AutoFriendship();
        }

        #region Parameters

        [DataMember]
        [OzA_Form(TabPage = "General", GroupBox = "Friend")]
        public OzConf_AutoFriendship AutoFriendship { get; set; }

        #endregion Parameters
    }

    /// <summary>
    /// Holds the ID of the user to whom guest chat users are automatically added as friends.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzConf_AutoFriendship")]
    public class OzConf_AutoFriendship
    {
        #region Parameters

        /// <summary>
        /// Entered as a plain user ID such as user@domain.
        /// </summary>
        [DataMember]
        [OzA_Form(Label = "Friend", Type = typeof(OzGPC_TextBox), Popup = "Please specify the ID of the friend you wish to use to talk with this guest. For example user@domain.", Order = 1001, Description = "Chat users will auotmatically be added to the friend list of the following user.", GroupBox = "Friend", LabelPosition = OzA.LabelPosition.Before)]
        public string Friend { get; set; }
        #endregion Parameters
    }
}
