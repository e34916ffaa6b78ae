/*
 * Runs a chat bot that hands out forms over chat and stores the answers that come back. Incoming
 * messages enter through In. Text starting with "#" is routed by dispatch and GetResponse to one
 * command handler, whose reply goes back to the sender; anything else is tried as a filled-out
 * form system message. Forms are looked up first in the lazily created registration list fed by
 * RegisterForm, then among the user forms of OzUserFormManager. The account power captured in
 * CreatePowers is shared by every handler and also drives the welcome flow that makes the first
 * friend the stored admin.
 */
using Ozeki.Ext.P2P;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq.Expressions;

namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Chat forms")]
    [OzA_Description("Create forms and send these forms to your employees or customers. Forms can be used to collect data in a structured way.", DescriptionTitle = "Business", Order = 200)]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("OzIcon_business_and_people/050-files-and-folders.svg")]
    [DataContract(Name = "OzChatForms", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Chat forms", DescriptionLabel = "Create a chat form to collect data.")]
    public class OzChatForms : OzChatBot
    {
        /// <summary>
        /// Key under which the admin's connection ID is saved and loaded on the account power; it
        /// must stay equal to the key written in createAdminWelcomeMesage.
        /// </summary>
        private const String GROUP_ADMIN = "admin";

        /// <summary>
        /// Forms registered by type through RegisterForm; null until createFormRegistration runs,
        /// so every reader calls that first.
        /// </summary>
        OzItemManager<OzFormRegistration> _formRegistration;
        /// <summary>
        /// Set once the registration list exists, so createFormRegistration builds it only once.
        /// </summary>
        bool _createdRegistration = false;
        /// <summary>
        /// Account power captured in CreatePowers; every handler that replies or loads the admin
        /// dereferences it, so commands depend on CreatePowers having run.
        /// </summary>
        OzPowerAccount powerAccount;

        public OzChatForms()
        {
        }

        public OzChatForms(string id) : base()
        {
            this.SetID(id);
        }

        /// <summary>
        /// Handles "#to user@domain formname" by sending the matched form to the given address and
        /// returning a confirmation to the sender. With "#to user@domain Survey" the pattern yields
        /// the address as group 1 and "Survey" as group 2. The address must contain "@" and no
        /// spaces, and the form name is the rest of the line.
        /// </summary>
        private String returnResponse_To(String text, OzFriend sender)
        {
            String adminId = powerAccount.Load(GROUP_ADMIN, sender.ConnectionID);
            var reg = Regex.Match(text, "^#to ([^@ ]*@[^ ]*) (.*)$");
            if (!reg.Success || reg.Groups.Count < 3)
            {
                return "No form will be sent out. You did not provide the destination and/or a form name. Use '#to user@domain formname' to send a form.";
            }
            String toAddress = reg.Groups[1].ToString();
            String param = reg.Groups[2].ToString();

            createFormRegistration();
            String msgData;
            // Registered forms win: exactly one match is sent, several matches stop with an
            // ambiguity reply, and only zero matches falls through to the user forms below.
            var regs = _formRegistration.Select().Where(f => f.Matches(param)).Query();
            if (regs.Count == 1)
            {
                msgData = OzMessageSystem_Form.CreateFormMessage(regs[0]);
                this.powerAccount.Account.SendChatMessage(new OzFriend(toAddress), msgData);
                return "The form has been sent to '" + toAddress + "' (" + param + ")";
            }
            else if (regs.Count > 1)
                return "No form will be filled out. Multiple forms match the name '" + param + "'. Please be more specific. Use #forms to list the available forms.";


            // User forms follow the same rule, and zero matches here is reported as not found.
            var formsUser = OzUserFormManager.Instance.Where(x => x.Matches(param)).ToList();
            if (formsUser.Count == 0)
                return "No form will be filled out. Could not find form with name '" + param + "'. Use #forms to list the available forms.";
            else if (formsUser.Count > 1)
                return "No form will be filled out. Multiple forms match the name '" + param + "'. Please be more specific. Use #forms to list the available forms.";
            msgData = OzMessageSystem_Form.CreateFormMessage(formsUser[0]);
            this.powerAccount.Account.SendChatMessage(new OzFriend(toAddress), msgData);
            return "The form has been sent to '" + toAddress + "' (" + param + ")";
        }

        /// <summary>
        /// Builds the "#forms" reply: names of registered forms and user forms are merged into one
        /// alphabetically sorted bullet list, followed by the total, so two registrations and one
        /// user form end with "3 forms listed".
        /// </summary>
        private String returnResponse_Forms(String text, OzFriend sender)
        {
            createFormRegistration();
            var registrations = _formRegistration.Select().Query();
            List<string> fm = new List<string>();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Forms:");
            int res = 0;
            foreach (var registration in registrations)
            {
                fm.Add(registration.Name);
                res++;
            }
            foreach (var managedItem in OzUserFormManager.Instance.Select().Query())
            {
                fm.Add(managedItem.Name);
                res++;
            }


            fm.Sort();
            foreach (String name in fm)
            {
                sb.AppendLine("• " + name);
            }
            sb.AppendLine(res.ToString() + " forms listed");
            return sb.ToString();
        }

        /// <summary>
        /// Commands take priority; a message is Processed if it was a known command or a filled-out
        /// form was stored, otherwise Rejected.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (dispatch(task))
                return OzProcResult.Processed;
            if (filledOutForm(task))
                return OzProcResult.Processed;
            return OzProcResult.Rejected;
        }

        /// <summary>
        /// Returns false for text not starting with "#" or for an unknown command, leaving the
        /// message to filledOutForm; a known command answers the sender unless its reply is empty.
        /// </summary>
        private bool dispatch(OzMessageDeliveryTask task)
        {
            if (!task.Message.Text.StartsWith("#")) return false;
            OzFriend sender = new OzFriend(task.Message.FromConnection, task.Message.FromAddress, task.Message.FromStation);
            // The first run of letters, lowercased, picks the command: "#Fill Survey" gives
            // "fill", since "#" is not a word character.
            String firstWord = Regex.Match(task.Message.Text, @"\b[@A-Za-z]+\b", RegexOptions.Singleline).Value.ToLowerInvariant();

            String resp;
            if (!GetResponse(firstWord, task.Message.Text, sender, out resp))
                return false;
            if (!String.IsNullOrEmpty(resp))
            {
                this.powerAccount.Account.SendChatMessage(sender, resp);
            }
            return true;
        }

        /// <summary>
        /// Maps a lowercased command word to its handler; true means the word was recognised even
        /// if resp stays null, and false leaves resp null.
        /// </summary>
        public bool GetResponse(String firstword, String MessageText, OzFriend sender, out String resp)
        {
            resp = null;
            switch (firstword)
            {
                case "help": { resp = returnResponse_Help(MessageText, sender); break; }
                case "admin": { resp = returnResponse_Admin(MessageText, sender); break; }
                case "forms": { resp = returnResponse_Forms(MessageText, sender); break; }
                case "fill": { resp = returnResponse_Fill(MessageText, sender); break; }
                case "to": { resp = returnResponse_To(MessageText, sender); break; }
                default: return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts a system message whose Data parameter holds a serialized item, deserializes it
        /// and hands it to whichever form source claims its type, with registered forms tried
        /// first.
        /// </summary>
        private bool filledOutForm(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message;

            if (!msg.IsSystemMessage()) return false;
            var sysMsg = OzMessageSystem.Decode(msg.Text);
            if (!sysMsg.Params.ContainsKey(OzMessageSystem_Form.KEY_Data))
                return false;
            if (!sysMsg.Params.TryGetValue(OzMessageSystem_Form.KEY_Data, out String formData))
                return false;
            var obj = OzSerialize.DeserializeJsonEnv(formData);
            if (obj == null) return false;

            var item = obj as OzManagedItem;
            if (filledOutFormIfFormReg(sysMsg, item) || filledOutFormIfUserForm(sysMsg, item))
                return true;
            return false;
        }

        /// <summary>
        /// Claims answers to user forms, recognised by the TypeSerialized parameter that the
        /// user-form message builders add. The item is stored in the first user form whose Matches
        /// accepts the Type parameter, and the status text from MasterAdd is discarded.
        /// </summary>
        private bool filledOutFormIfUserForm(OzMessageSystem sysMsg, OzManagedItem item)
        {
            if (!sysMsg.Params.TryGetValue(OzMessageSystem_Form.KEY_TypeSerialized, out String serType))
                return false;
            if (!sysMsg.Params.TryGetValue(OzMessageSystem_Form.KEY_Type, out String typeName))
                return false;

            var forms = OzUserFormManager.Instance.Where(x => x.Matches(typeName)).ToList();
            if (forms.Count == 0)
                return false;
            String retMsg;
            forms[0].ItemManager.MasterAdd(item, OzUpdateEventType.Added, out retMsg);
            return true;
        }

        /// <summary>
        /// Claims answers to registered forms, whose messages carry Type but never TypeSerialized;
        /// this check keeps the two sources apart. The item goes to the first matching
        /// registration's item manager.
        /// </summary>
        private bool filledOutFormIfFormReg(OzMessageSystem sysMsg, OzManagedItem item)
        {
            if (sysMsg.Params.ContainsKey(OzMessageSystem_Form.KEY_TypeSerialized))
                return false;
            if (!sysMsg.Params.TryGetValue(OzMessageSystem_Form.KEY_Type, out String typeName))
                return false;

            createFormRegistration();
            var forms = _formRegistration.Select().Where(f => f.Matches(typeName)).Query();
            if (forms.Count == 0)
                return false;
            String retMsg;
            forms[0].ItemManager.MasterAdd(item, OzUpdateEventType.Added, out retMsg);
            return true;
        }

        /// <summary>
        /// Replies to "#admin" with the stored admin connection ID.
        /// </summary>
        private String returnResponse_Admin(String text, OzFriend sender)
        {
            String adminId = powerAccount.Load(GROUP_ADMIN, sender.ConnectionID);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Group admin:");
            sb.AppendLine("• " + adminId);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the "#help" text; the sender counts as admin only when their connection ID equals
        /// the one saved under the admin key, and only then are the add and delete lines shown.
        /// </summary>
        private String returnResponse_Help(String text, OzFriend sender)
        {
            String adminId = powerAccount.Load(GROUP_ADMIN, sender.ConnectionID);
            bool isAdmin = !(adminId != sender.ConnectionID);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("#admin - find out who is admin");
            sb.AppendLine("#help - print this help");
            if (isAdmin)
                sb.AppendLine("#add formname - add a form");
            if (isAdmin)
                sb.AppendLine("#del formname - del a form");
            sb.AppendLine("#fill formname - fill out a form");
            sb.AppendLine("#to user@domain formname - send a form");
            sb.AppendLine("#forms - list forms");
            return sb.ToString();
        }

        /// <summary>
        /// Handles "#fill formname" by returning the form message itself as the reply, so dispatch
        /// sends the form back to the requester; forms are resolved in the same order as in
        /// returnResponse_To.
        /// </summary>
        private String returnResponse_Fill(String text, OzFriend sender)
        {
            String adminId = powerAccount.Load(GROUP_ADMIN, sender.ConnectionID);
            // Text no longer than "#fill " has no name; "#fill    " passes this check but trims to
            // empty below.
            if (text.Length <= ("#fill ").Length)
            {
                return "No form will be filled out. You did not provide the forms name. Use #forms to list the available forms.";
            }
            String param = text.Substring("@fill ".Length).Trim();
            if (param.Length == 0)
            {
                return "No form will be filled out. You did not provide the forms name. Use #forms to list the available forms.";
            }

            createFormRegistration();
            var regs = _formRegistration.Select().Where(f => f.Matches(param)).Query();
            if (regs.Count == 1)
                return OzMessageSystem_Form.CreateFormMessage(regs[0]);
            else if (regs.Count > 1)
                return "No form will be filled out. Multiple forms match the name '" + param + "'. Please be more specific. Use #forms to list the available forms.";

            var formsUser = OzUserFormManager.Instance.Where(x => x.Matches(param)).ToList();
            if (formsUser.Count == 0)
                return "No form will be filled out. Could not find form with name '" + param + "'. Use #forms to list the available forms.";
            else if (formsUser.Count > 1)
                return "No form will be filled out. Multiple forms match the name '" + param + "'. Please be more specific. Use #forms to list the available forms.";
            return OzMessageSystem_Form.CreateFormMessage(formsUser[0]);
        }

        /// <summary>
        /// Sends a welcome message to each newly added friend, except when the friend's connection
        /// ID equals this bot's own ID.
        /// </summary>
        private void PowerFriends_OnFriendAdded(object sender, OzEventArgs<OzFriend> e)
        {
            if (invalidFriendship(e.Item))
                return;
            pushWelcomeMessageToFriend(e.Item);
        }

        /// <summary>
        /// True means skip: the friend has the same connection ID as this bot.
        /// </summary>
        private bool invalidFriendship(OzFriend f)
        {
            if (f.ConnectionID != this.ID) return false;
            return true;
        }

        private void pushWelcomeMessageToFriend(OzFriend friend)
        {
            var msgData = createDefaultWelcomeMessage(friend);
            powerAccount.Account.SendChatMessage(friend, msgData);
        }

        /// <summary>
        /// When this bot's friend list is empty, the new friend is made admin; otherwise the plain
        /// user greeting is used.
        /// </summary>
        private String createDefaultWelcomeMessage(OzFriend friend)
        {
            if (friendCount() == 0)
            {
                return createAdminWelcomeMesage(friend);
            }
            return createUserWelcomeMesage();
        }

        /// <summary>
        /// Saves the friend's connection ID under "admin", the key GROUP_ADMIN reads, which is what
        /// later makes help show admin commands to this friend.
        /// </summary>
        private String createAdminWelcomeMesage(OzFriend friend)
        {
            const String KEY_ADMIN = "admin";
            powerAccount.Save(KEY_ADMIN, friend.ConnectionID);
            return "Welcome to chat forms. As you are the first member, you are the admin user. This means, you can add or remove forms. Send '#help' for available commands.";
        }

        private String createUserWelcomeMesage()
        {
            return "Welcome to chat forms. Send '#help' for available commands.";
        }

        private int friendCount() { return OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.MySelfAsFriend).Count; }

        /// <summary>
        /// Lazily creates the registration list; repeated calls keep the existing list and its
        /// registrations.
        /// </summary>
        private void createFormRegistration()
        {
            if (_createdRegistration) return;
            _createdRegistration = true;
            _formRegistration = new OzItemManager<OzFormRegistration>();
        }

        /// <summary>
        /// Registers a form type together with the item manager that will receive its answers; a
        /// type whose full name is already registered is ignored, so the first item manager stays.
        /// </summary>
        public void RegisterForm(Type t, OzItemManager itemManager)
        {
            createFormRegistration();
            String typeName = t.FullName;
            if (_formRegistration.Select().Where(x => x.FormType == typeName).Query().Count > 0) return;
            OzFormRegistration fr = new OzFormRegistration(t, itemManager);
            _formRegistration.Add(fr);
        }

        /// <summary>
        /// Refuses the desktop access, GUI access and power selector powers; every other power type
        /// may be created.
        /// </summary>
        public override bool CanCreatePower(Type t)
        {
            if (t == typeof(OzPowerDesktopAccess)) return false;
            if (t == typeof(OzPowerGUIAccess)) return false;
            if (t == typeof(OzPowerPowerSelector)) return false;
            return true;
        }

        /// <summary>
        /// Creates the remote-friends and event-log powers, then takes the account power and
        /// subscribes to friend additions; the account power has to be present in PowerHost here,
        /// since it is dereferenced immediately.
        /// </summary>
        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerRemoteFriends));
            CreatePower(typeof(OzPowerEventLog));
            powerAccount = PowerHost.GetPower<OzPowerAccount>();
            powerAccount.Account.OnFriendAdded += PowerFriends_OnFriendAdded;
        }

        /// <summary>
        /// Removes the friend-added handler attached in CreatePowers.
        /// </summary>
        public override void DisposePowers()
        {
            powerAccount.Account.OnFriendAdded -= PowerFriends_OnFriendAdded;
        }
    }
}
