/*
 * Applies IMAP STORE to message tags. The raw params are kept until GetResponseSafe, which chops
 * off the sequence set and the data item name and resolves the messages through the GetMessages
 * hook. Then, under the session's MailboxSync lock, it rejects the request if any message was
 * deleted, or else adds, removes or replaces tags. IMAP flags map to tags: "\Seen" becomes "Seen"
 * and "$Work" becomes "Imap_Tag_Custom_Work". Each changed task is saved with Mailbox.UpdateTask.
 * Unless the item ends in ".SILENT", one untagged FETCH line per message is written after the
 * lock, then the tagged OK.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal class OzImapCommand_Store : OzImapCommand
    {
        /// <summary>
        /// Holds the whole parameter string, such as "1:3 +FLAGS (\Seen)". GetResponseSafe chops
        /// pieces off its front, so that call changes this field.
        /// </summary>
        private string _commandParams;

        public override void AppendCommandParams(string commandParams)
        {
            this._commandParams = commandParams;
        }

        /// <summary>
        /// All flags are added to a task before it is saved, so there is one UpdateTask per task.
        /// </summary>
        private void addTags(IEnumerable<OzMessageDeliveryTask> tasks, string[] flagList)
        {
            foreach (OzMessageDeliveryTask task in tasks)
            {
                foreach (string str in flagList)
                {
                    task.Message.Tags.AddTag(str);
                }
                base.Session.Mailbox.UpdateTask(task);
            }
        }

        /// <summary>
        /// The ".SILENT" test ignores case. The flags are read after the update, so each line shows
        /// the new state.
        /// </summary>
        private void appendUntaggedResponses(StringBuilder sb, string dataItem, OzMessageDeliveryTask[] tasksSelected)
        {
            if (!dataItem.ToUpperInvariant().EndsWith(".SILENT"))
            {
                foreach (OzMessageDeliveryTask task in tasksSelected)
                {
                    string fetchFlagsData = OzImapFetchDataItem_Flags.GetFlagsData(task.Message);
                    this.AppendUntaggedResponse(sb, task.Message, fetchFlagsData);
                }
            }
        }

        /// <summary>
        /// For example, position tag "4" with flags "\Seen \Recent" gives "* 4 FETCH (FLAGS (\Seen
        /// \Recent))".
        /// </summary>
        protected virtual void AppendUntaggedResponse(StringBuilder sb, OzMessage message, string fetchFlagsData)
        {
            string tag = message.Tags.GetTag("Imap_Position");
            sb.Append(
                "* " + 
                tag + 
                " FETCH (FLAGS (" + 
                fetchFlagsData + 
                "))\r\n" 
            );
        }

        /// <summary>
        /// Compares in lower case, so "\SEEN" and "\Draft" pass while "\Recent" does not.
        /// </summary>
        private static bool isSystemFlagValid(string flag)
        {
            flag = flag.ToLowerInvariant();
            if (!(((!(flag == "\\seen") && !(flag == "\\answered")) && !(flag == "\\flagged")) && !(flag == "\\deleted")))
            {
                return true;
            }
            return (flag == "\\draft");
        }

        /// <summary>
        /// Resolves by sequence position here. The UID subclass overrides this hook to resolve by
        /// UID.
        /// </summary>
        protected virtual OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return this.GetMessagesByPos(sequenceSet);
        }

        /// <summary>
        /// Clears the five system flag tags and every tag whose key starts with "Imap_Tag_Custom_".
        /// The keys are taken from GetTagsCopy. Tags with other prefixes are kept.
        /// </summary>
        private void removeAllImapTags(OzMessageDeliveryTask task)
        {
            task.Message.Tags.RemoveTag("Seen");
            task.Message.Tags.RemoveTag("Answered");
            task.Message.Tags.RemoveTag("Flagged");
            task.Message.Tags.RemoveTag("Deleted");
            task.Message.Tags.RemoveTag("Draft");
            foreach (string str in (
                from x in task.Message.Tags.GetTagsCopy() 
                select x.Key).Where<string>(x => x.StartsWith("Imap_Tag_Custom_")))
            {
                task.Message.Tags.RemoveTag(str);
            }
        }

        protected override string GetResponseSafe()
        {
            // For "1:3 +FLAGS (\Seen)", this step gives item "1:3", then dataItem "+FLAGS", and
            // leaves "(\Seen)" as the flag list.
            string item = CyneTraStrings.ChopFront(ref this._commandParams, " ");
            string dataItem = CyneTraStrings.ChopFront(ref this._commandParams, " ");
            OzMessageDeliveryTask[] messages = this.GetMessages(item);
            // The deletion check and the tag update run under the same lock, so a holder of
            // MailboxSync cannot delete messages between the two.
            lock (base.Session.MailboxSync)
            {
                // If any message is already deleted, NO is returned before any tag is changed.
                if (base.Session.Mailbox.IsAnyTaskDeleted(messages))
                {
                    return base.GetResponse_NO("Some of the messages no longer exist.");
                }
                this.updateTags(messages, dataItem, this._commandParams);
            }
            StringBuilder sb = new StringBuilder();
            this.appendUntaggedResponses(sb, dataItem, messages);
            sb.Append(base.Tag + " OK Store completed.\r\n");
            return sb.ToString();
        }

        public static string[] ParseFlags(string flagList)
        {
            // Anything shorter than four characters, such as "()" or "(\)", yields no flags.
            if (flagList.Length < 4)
            {
                return new string[0];
            }
            // Strips all leading "(" and trailing ")" characters before the list is split on
            // single spaces.
            flagList = flagList.TrimStart(new char[] { '(' })
                .TrimEnd(new char[] { ')' });
            string[] flags = flagList.Split(new char[] { ' ' });
            List<string> list = new List<string>();
            foreach (string str in flags)
            {
                // For tokens of two or more characters, the first character is dropped. "\Seen" is
                // kept as "Seen" only if it is one of the five system flags, and its case is kept
                // as written. "$Work" becomes "Imap_Tag_Custom_Work". Any other token is ignored.
                if (str.Length >= 2)
                {
                    string item = str.Substring(1);
                    if (str.StartsWith("\\"))
                    {
                        if (isSystemFlagValid(str))
                        {
                            list.Add(item);
                        }
                    }
                    else if (str.StartsWith("$"))
                    {
                        list.Add("Imap_Tag_Custom_" + item);
                    }
                }
            }
            return list.ToArray();
        }

        private void removeTags(IEnumerable<OzMessageDeliveryTask> tasks, string[] flagList)
        {
            foreach (OzMessageDeliveryTask task in tasks)
            {
                foreach (string str in flagList)
                {
                    task.Message.Tags.RemoveTag(str);
                }
                base.Session.Mailbox.UpdateTask(task);
            }
        }

        /// <summary>
        /// FLAGS replaces the whole IMAP flag set: every system and custom tag is cleared before
        /// the new ones are added.
        /// </summary>
        private void replaceTags(IEnumerable<OzMessageDeliveryTask> tasks, string[] flagList)
        {
            foreach (OzMessageDeliveryTask task in tasks)
            {
                this.removeAllImapTags(task);
                foreach (string str in flagList)
                {
                    task.Message.Tags.AddTag(str);
                }
                base.Session.Mailbox.UpdateTask(task);
            }
        }

        private void updateTags(IEnumerable<OzMessageDeliveryTask> tasks, string dataItem, string tags)
        {
            // The checks use StartsWith, so "FLAGS.SILENT" and "+FLAGS.SILENT" match too. "+FLAGS"
            // and "-FLAGS" do not start with "FLAGS", so the order of the tests does not matter.
            // Any other item changes nothing.
            string[] flagList = ParseFlags(tags);
            string str = dataItem.ToUpperInvariant();
            if (str.StartsWith("FLAGS"))
            {
                this.replaceTags(tasks, flagList);
            }
            else if (str.StartsWith("+FLAGS"))
            {
                this.addTags(tasks, flagList);
            }
            else if (str.StartsWith("-FLAGS"))
            {
                this.removeTags(tasks, flagList);
            }
        }
    }
}
