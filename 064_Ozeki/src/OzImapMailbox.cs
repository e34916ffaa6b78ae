/*
 * Keeps one shared mailbox object per folder ID for every IMAP session that has that folder open,
 * and keeps IMAP UIDs for the folder's messages. Sessions get a copy through GetCopy and leave
 * through Unsubscribe; the last one to leave detaches the folder events and drops the shared
 * object. Changes a session makes go through AddTask, UpdateTask and DeleteTask, which change the
 * folder and tell the other copies. Changes made to the folder by other code arrive through folder
 * events and are passed on to every copy as forked tasks. The highest UID and the UIDVALIDITY
 * value are kept as folder tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Lock order is SYNC (the static registry) first, then Sync (this instance); _uidSync only
    /// guards UID counters.
    /// </summary>
    class OzImapMailbox
    {
        private static readonly object SYNC = new object();
        /// <summary>
        /// Maps a folder ID to its shared mailbox; every access is under SYNC.
        /// </summary>
        private static Dictionary<string, OzImapMailbox> _instances = new Dictionary<string, OzImapMailbox>();
        
        private OzQueue _folder;
        private List<IOzImapMailbox> _subscribers;
        /// <summary>
        /// Tasks this class wrote to the folder itself, kept so that the folder event they cause
        /// can be recognised and not announced twice.
        /// </summary>
        private List<OzMessageDeliveryTask> _tasksAdded;
        private List<OzMessageDeliveryTask> _tasksUpdated;
        private List<OzMessageDeliveryTask> _tasksDeleted;

        public String FolderId
        {
            get { return _folder?.ID; }
        }

        public readonly object Sync = new object();
        private readonly object _uidSync = new object();

        /// <summary>
        /// The order matters: the lists must exist before events can arrive, and the highest UID is
        /// settled before new messages are numbered, so new UIDs continue above the existing ones.
        /// </summary>
        public OzImapMailbox(OzQueue folder)
        {
            _folder = folder;
            initFields();
            initMaxUid();
            addUidToNewMessages();
            subscribeForFolderEvents();
            validateUids();
        }

        private void initFields()
        {
            _subscribers = new List<IOzImapMailbox>();
            _tasksAdded = new List<OzMessageDeliveryTask>();
            _tasksUpdated = new List<OzMessageDeliveryTask>();
            _tasksDeleted = new List<OzMessageDeliveryTask>();
        }

        /// <summary>
        /// Creates and returns an OzImapMailbox copy for the given session.
        /// Multiple IMAP sessions may exist for the same foldes. If that is the case, they will share the same OzImapMailbox instance.
        /// If all instances are unsubscribed, then the OzImapMailbox instance is removed.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static OzImapMailboxCopy GetCopy(OzP_EmailImapServer session, OzQueue folder)
        {
            lock (SYNC)
            {
                OzImapMailbox instance;
                // With two sessions on one folder, the second finds the first one's instance here
                // and shares it.
                if (!_instances.TryGetValue(folder.ID, out instance))
                {
                    instance = new OzImapMailbox(folder);
                    _instances.Add(folder.ID, instance);
                }

                // The copy is filled and subscribed within one hold of Sync, and the folder event
                // handlers also take Sync, so no handled event can fall between the copy's
                // snapshot and its subscription.
                lock (instance.Sync)
                {
                    OzImapMailboxCopy copy = new OzImapMailboxCopy(session, instance);
                    copy.ReloadTasks();
                    instance.Subscribe(copy);

                    return copy;
                }
            }
        }

        protected static void RemoveInstance(OzImapMailbox imapMailbox)
        {
            lock (SYNC)
            {
                _instances.Remove(imapMailbox.FolderId);
            }
        }

        protected void Subscribe(IOzImapMailbox mailbox)
        {
            lock (Sync)
            {
                _subscribers.Add(mailbox);
            }
        }

        public void Unsubscribe(IOzImapMailbox mailbox)
        {
            // SYNC is held across the check and the removal, so GetCopy cannot hand out this
            // instance after its last subscriber leaves and before it is dropped.
            lock (SYNC)
            {
                lock (Sync)
                {
                    _subscribers.Remove(mailbox);
                    // Other sessions still use the folder, so the instance and its event handlers
                    // stay.
                    if (_subscribers.Count != 0) { return; }
                }
                
                unsubscribeFromFolderEvents();
                RemoveInstance(this);
            }
        }

        /// <summary>
        /// Returns static copies of all subscribed Tasks in the folder, ordered by UID
        /// </summary>
        /// <returns></returns>
        public List<OzMessageDeliveryTask> GetTasksCopyOrdered()
        {
            lock (Sync)
            {
                // Sorts by the numeric UID, so UIDs 2, 10 and 9 come back as 2, 9, 10, not in text
                // order.
                return makeCopy(_folder.Select().Query()).OrderBy(t => CyneTraStrings.ToInt(t.Message.Tags.GetTag(OzImapTag.UID))).ToList();
            }
        }

        private List<OzMessageDeliveryTask> makeCopy(List<OzMessageDeliveryTask> tasks)
        {
            List<OzMessageDeliveryTask> copies = new List<OzMessageDeliveryTask>(tasks.Count);
            foreach (var task in tasks)
            {
                copies.Add(task.Fork());
            }

            return copies;
        }

        public void AddTask(IOzImapMailbox sender, OzMessageDeliveryTask task)
        {
            // A task already in the folder is ignored.
            if (_folder.ContainsKey(task.ID)) { return; }
            task = task.Fork();
            // The forked copy loses its position tag before it is stored.
            task.Message.Tags.RemoveTag(OzImapTag.POS);

            lock (Sync)
            {
                // Recorded first, so the folder_OnItemAdded event caused by the Add below finds
                // the entry and returns without numbering the task again or notifying twice.
                _tasksAdded.Add(task);
                _folder.Add(task);
                foreach (var subscriber in _subscribers)
                {
                    // Unlike update and delete, the sender is told as well.
                    subscriber.OnTaskAdded(task);
                }
            }
        }

        public void UpdateTask(IOzImapMailbox sender, OzMessageDeliveryTask task)
        {
            if (!_folder.ContainsKey(task.ID)) { return; }
            // A change that leaves the flags text the same is dropped, so the other sessions get
            // no empty update.
            if (!flagsChanged(task)) { return; }
            task = task.Fork();
            task.Message.Tags.RemoveTag(OzImapTag.POS);
            lock (Sync)
            {
                _tasksUpdated.Add(task);
                _folder.UpdateItem(task);
                foreach (var subscriber in _subscribers)
                {
                    // The session that made the change already knows it.
                    if (subscriber == sender) { continue; }
                    subscriber.OnTaskUpdated(task);
                }
            }
        }

        public void DeleteTask(IOzImapMailbox sender, OzMessageDeliveryTask task)
        {
            if (!_folder.ContainsKey(task.ID)) { return; }
            lock (Sync)
            {
                _tasksDeleted.Add(task);
                _folder.Remove(task);
                foreach (var subscriber in _subscribers)
                {
                    if (subscriber == sender) { continue; }
                    subscriber.OnTaskDeleted(task);
                }
            }
        }

        private bool flagsChanged(OzMessageDeliveryTask task)
        {
            OzMessageDeliveryTask original = _folder.FirstOrDefault(t => t.ID == task.ID);
            // A task missing from the folder counts as changed.
            if (original == null) { return true; }

            String flagsOriginal = OzImapFetchDataItem_Flags.GetFlagsData(original.Message);
            String flagsNew = OzImapFetchDataItem_Flags.GetFlagsData(task.Message);

            return flagsOriginal != flagsNew;
        }

        private void folder_OnItemAdded(object sender, Ozeki.OzEventArgs<Ozeki.OzMessageDeliveryTask> e)
        {
            OzMessageDeliveryTask task = e.Item;
            lock (Sync)
            {
                // A match means this class added the task through AddTask and has already notified
                // the subscribers.
                if (_tasksAdded.Remove(task)) { return; } // Still true if the item had been deleted

                // A message that arrives from outside gets the next UID, which is written back to
                // the folder with MasterUpdate before anyone is told.
                int uid = GetNextUid();
                task.Message.Tags.AddTag(OzImapTag.UID, uid.ToString());
                _folder.MasterUpdate(task, false);

                foreach (var subscriber in _subscribers)
                {
                    // Each subscriber gets its own fork, so no session can change another
                    // session's task object.
                    OzMessageDeliveryTask taskCopy = task.Fork();
                    subscriber.OnTaskAdded(taskCopy);
                }
            }
        }

        private void folder_OnItemUpdated(object sender, Ozeki.OzEventArgs<Ozeki.OzMessageDeliveryTask> e)
        {
            OzMessageDeliveryTask task = e.Item;
            lock (Sync)
            {
                // A match means UpdateTask caused this event and has already notified the other
                // subscribers.
                if (_tasksUpdated.Remove(task)) { return; }
                foreach (var subscriber in _subscribers)
                {
                    OzMessageDeliveryTask taskCopy = task.Fork();
                    subscriber.OnTaskUpdated(taskCopy);
                }
            }
        }

        private void folder_OnItemDeleted(object sender, Ozeki.OzEventArgs<Ozeki.OzMessageDeliveryTask> e)
        {
            OzMessageDeliveryTask task = e.Item;
            lock (Sync)
            {
                // A match means DeleteTask caused this event and has already notified the other
                // subscribers.
                if (_tasksDeleted.Remove(task)) { return; }
                foreach (var subscriber in _subscribers)
                {
                    OzMessageDeliveryTask taskCopy = task.Fork();
                    subscriber.OnTaskDeleted(taskCopy);
                }
            }
        }

        private void subscribeForFolderEvents()
        {
            _folder.OnItemAdded += folder_OnItemAdded;
            _folder.OnItemUpdated += folder_OnItemUpdated;
            _folder.OnItemDeleted += folder_OnItemDeleted;
        }

        private void unsubscribeFromFolderEvents()
        {
            _folder.OnItemAdded -= folder_OnItemAdded;
            _folder.OnItemUpdated -= folder_OnItemUpdated;
            _folder.OnItemDeleted -= folder_OnItemDeleted;
        }

        /// <summary>
        /// Returns the next available unused UID that was not used before
        /// </summary>
        /// <returns></returns>
        public int GetNextUid()
        {
            // The read, increment and store happen under one lock, so two callers never get the
            // same UID; with MaxUid 7 this returns 8 and stores 8.
            lock (_uidSync)
            {
                int uid = MaxUid;
                uid++;
                MaxUid = uid;
                return uid;
            }
        }

        /// <summary>
        /// Returns the maximum UID that has ever been used in this folder
        /// </summary>
        public int MaxUid
        {
            get { return CyneTraStrings.ToInt(_folder.Tags.GetTag(OzImapTag.UID_MAX)); }
            // Negative values are stored as 0, and each change is saved at once through the
            // folder's Qm.UpdateItem.
            private set
            {
                if (value < 0) { value = 0; }
                _folder.Tags.AddTag(OzImapTag.UID_MAX, value.ToString());
                _folder.Qm.UpdateItem(_folder);
            }
        }

        /// <summary>
        /// Returns the UIDVALIDITY value of this folder.
        /// UIDs are only valid if UIDVALIDITY is unchanged.
        /// </summary>
        public int UidValidity
        {
            get
            {
                int uidValidity;
                // A missing or unparsable tag makes a new value, which is saved, so later reads
                // return the same number.
                if (int.TryParse(_folder.Tags.GetTag(OzImapTag.UID_VALIDITY), out uidValidity)) { return uidValidity; }
                
                uidValidity = regenerateUidValidity();
                return uidValidity;
            }
        }

        private int regenerateUidValidity()
        {
            lock (_uidSync)
            {
                // The new value is saved on the folder before it is returned.
                String uidValidity = CyneTraStrings.RandomIntString(7);
                _folder.Tags.AddTag(OzImapTag.UID_VALIDITY, uidValidity);
                _folder.Qm.UpdateItem(_folder);
                return CyneTraStrings.ToInt(uidValidity);
            }
        }

        private void initMaxUid()
        {
            // A stored maximum above 0 is kept even if it is higher than every message's UID, so
            // UIDs that were used once are not given out again.
            if (MaxUid > 0) { return; }

            // Uses the highest UID found on the messages, or 0 when none has one, so numbering
            // then starts at 1.
            int maxUid = (from x in _folder.Select().Where(x => x.Message.Tags.ContainsTag(OzImapTag.UID))
                          select CyneTraStrings.ToInt(x.Message.Tags.GetTag(OzImapTag.UID))).OrderByDescending(x => x).FirstOrDefault();

            MaxUid = maxUid;
        }

        private void addUidToNewMessages()
        {
            // Messages without a UID are numbered oldest first by CreateDate, each getting the
            // next UID.
            foreach (var task in (from x in _folder.Select().Where(x => !x.Message.Tags.ContainsTag(OzImapTag.UID)).Query() orderby x.CreateDate select x).ToArray())
            {
                int uid = GetNextUid();
                task.Message.Tags.AddTag(OzImapTag.UID, uid.ToString());
                _folder.UpdateItem(task);
            }
        }

        /// <summary>
        /// IMAP UIDs are integers assigned to messages in a folder in ascending order, without gaps between them.
        /// </summary>
        private void validateUids()
        {
            // Walks the messages in UID order. The flag stays true while each UID is at least 1
            // and above the one before it; a missing or unparsable tag reads as 0, and a list such
            // as 1, 2, 2 clears the flag. An empty folder passes.
            List<OzMessageDeliveryTask> copies = _folder.Select().OrderBy(t => CyneTraStrings.ToInt(t.Message.Tags.GetTag(OzImapTag.UID)))
                                                               .Query();
            bool integrityViolated = true;
            int lastUid = -1;

            for (int i = 0; i < copies.Count; i++)
            {
                int tagAsInt;
                int.TryParse(copies[i].Message.Tags.GetTag(OzImapTag.UID), out tagAsInt);

                if (tagAsInt < 1) { integrityViolated = false; }                    // UIDs cannot contain 0 or negative values
                if (i != 0 && tagAsInt <= lastUid) { integrityViolated = false; }   // UIDs must be in ascending order
                if (!integrityViolated) { break; }

                lastUid = tagAsInt;
            }

            if (integrityViolated) { return; }

            OzLogger.Log(OzFramework.LogSource, LogLevel.Warning, "IMAP UID integrity violated. Regenerating UIDs... Folder ID: " + _folder.ID);
            regenerateUids();
        }

        private void regenerateUids()
        {
            lock (Sync)
            {
                // Renumbers every message by CreateDate from 1 to n and sets MaxUid to n, so three
                // messages get UIDs 1, 2, 3 and MaxUid becomes 3. A new UIDVALIDITY tells clients
                // that the UIDs they cached no longer hold.
                OzMessageDeliveryTask[] copies = _folder.Select().OrderBy(x => x.CreateDate).Query().ToArray();

                MaxUid = copies.Length;
                regenerateUidValidity();

                for (int i = 0; i < copies.Length; i++)
                {
                    OzMessageDeliveryTask task = copies[i];
                    string uid = (i + 1).ToString();

                    // A message whose UID is already right is not written again.
                    if (task.Message.Tags.GetTag(OzImapTag.UID) == uid) { continue; }
                    task.Message.Tags.AddTag(OzImapTag.UID, uid);
                    _folder.UpdateItem(task);
                }
            }
        }

        private void logUpdatedUid(string uidOriginal, string uidShouldBe, OzMessageDeliveryTask task)
        {
            // An empty original means the task had no UID before, so the log says adding rather
            // than updating.
            if (string.IsNullOrEmpty(uidOriginal))
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Notice, "Adding new UID tag (" + FolderId + ", " + uidShouldBe 
                    + ") to task " + task);
                return;
            }

            OzLogger.Log(OzFramework.LogSource, LogLevel.Notice, "Updating UID tag (" + FolderId + ", " + uidOriginal + " -> " + uidShouldBe 
                + ") of task " + task);
        }

    }


}
