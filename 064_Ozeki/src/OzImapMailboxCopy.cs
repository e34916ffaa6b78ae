/*
 * Keeps one session's snapshot of a shared mailbox so that IMAP sequence numbers stay stable until
 * the client is told about changes. The shared OzImapMailbox reports changes through OnTaskAdded,
 * OnTaskUpdated and OnTaskDeleted, which queue updates and raise OnUpdateRequired. The
 * SyncMailboxNow methods later drain the queue, apply it to the snapshot and return untagged
 * EXISTS, FETCH FLAGS and EXPUNGE lines. Each task's Imap_Position tag holds its 1-based sequence
 * number, ordered by the numeric Imap_Uid tag. _mailbox.Sync guards the shared mailbox and
 * _updateSync guards the pending list; UpdateTask takes them in that order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Ozeki
{
	class OzImapMailboxCopy : IDisposable, IOzImapMailbox
	{
		OzP_EmailImapServer _session;
		OzImapMailbox _mailbox;
		/// <summary>
		/// The snapshot; sequence positions are computed from it, not from the shared mailbox.
		/// </summary>
		OzQueue _mailboxCopy;
		int _disposeCount;
		/// <summary>
		/// Pending changes in arrival order, guarded by _updateSync.
		/// </summary>
		List<OzImapMailboxUpdate> _updates;
		readonly object _updateSync = new object();
		
		public object MailboxSync {
			get { return _mailbox.Sync; }
		}
		
		public OzImapMailboxCopy(OzP_EmailImapServer session, OzImapMailbox mailbox)
		{
			_session = session;
			_mailbox = mailbox;
			initFields();
		}

		private void initFields()
		{
			_mailboxCopy = new OzQueue();
			_updates = new List<OzImapMailboxUpdate>();
		}
		
		public void ReloadTasks()
		{
			lock (_mailbox.Sync)
			{
				// Positions 1..n are written before the tasks enter the snapshot, and the whole
				// copy is replaced under the shared lock, so it reflects one consistent state.
				var tasksOrdered = _mailbox.GetTasksCopyOrdered();
				addPositionTags(tasksOrdered);
				_mailboxCopy.Clear();
				_mailboxCopy.Add(tasksOrdered);
			}
		}
		
		void logError(string errorMessage)
		{
			OzLogger.Log(_session.LogSource, LogLevel.Error, errorMessage + " Folder: " + _mailboxCopy.ToString());
		}

		void logError(string errorMessage, OzMessageDeliveryTask task)
		{
			OzLogger.Log(_session.LogSource, LogLevel.Error, errorMessage + " Folder: " + _mailboxCopy.ToString() + " Task: " + task.ToString());
		}

		List<string> processUpdate(List<OzImapMailboxUpdate> updates)
		{
			// Renumbering first aligns positions with the snapshot before this batch; renumbering
			// again afterwards gives later commands the post-batch numbering.
			updatePositionTags();
			var expungedPositions = new List<int>();
			var responses = new List<string>();
			foreach (var update in updates)
			{
				processUpdate(update, responses, expungedPositions);
			}
			updatePositionTags();
			return responses;
		}
		
		bool processUpdate(OzImapMailboxUpdate update, List<string> untaggedResponses, List<int> expungedPositions)
		{
			switch (update.MyUpdateType)
			{
				case OzImapMailboxUpdate.UpdateType.ADD:
					if (_mailboxCopy.ContainsKey(update.Task.ID))
					{
						return true;
					}
					// The new count is both the new task's position and the EXISTS value: with 5
					// tasks the line is "* 6 EXISTS".
					string pos = (_mailboxCopy.Count + 1).ToString();
					update.Task.Message.Tags.AddTag("Imap_Position", pos);
					_mailboxCopy.Add(update.Task);
					untaggedResponses.Add("* " + pos + " EXISTS");
					return true;
				case OzImapMailboxUpdate.UpdateType.UPDATE:
					if (! _mailboxCopy.ContainsKey(update.Task.ID))
					{
						return true;
					}
					int position = updateFlags(update.Task);
					if (position < 1)
					{
						return false;
					}
					// Positions inside a batch are pre-batch values, so earlier EXPUNGEs in the
					// same batch shift them down.
					position = getFinalPos(position, expungedPositions);
					string flags = OzImapFetchDataItem_Flags.GetFlagsData(update.Task.Message);
					untaggedResponses.Add("* " + position.ToString() + " FETCH (FLAGS (" + flags + "))");
					return true;
				case OzImapMailboxUpdate.UpdateType.DELETE:
					if (! _mailboxCopy.ContainsKey(update.Task.ID))
					{
						return true;
					}
					int deletedPosition = deleteTaskFromMailbox(update.Task);
					if (deletedPosition < 1)
					{
						return false;
					}
					deletedPosition = getFinalPos(deletedPosition, expungedPositions);
					// The adjusted position is recorded, matching how the client renumbers after
					// each EXPUNGE line.
					expungedPositions.Add(deletedPosition);
					untaggedResponses.Add("* " + deletedPosition.ToString() + " EXPUNGE");
					return true;
				default:
					return false;
			}
		}
		
		int updateFlags(OzMessageDeliveryTask task)
		{
			var mailboxCopyTask = _mailboxCopy.FirstOrDefault(t => t.ID == task.ID);
			if (mailboxCopyTask == null)
			{
				logError("Cannot update task flags because it does not exist in folder.", task);
				return -1;
			}
			mailboxCopyTask.Message.Tags = updateFlags(mailboxCopyTask.Message.Tags, task.Message.Tags);
			_mailboxCopy.UpdateItem(mailboxCopyTask);
			int position;
			// TryParse leaves 0 on failure, which the caller treats as a miss, just like the -1
			// returned for an absent task.
			if (! int.TryParse(mailboxCopyTask.Message.Tags.GetTag("Imap_Position"), out position) || 
				position < 1)
			{
				logError("IMAP POS tag parse error occured while updating task flags.", task);
			}
			return position;
		}
		
		OzTags updateFlags(OzTags currentTags, OzTags newTags)
		{
			var tmpTagPosition = currentTags.GetTag("Imap_Position");
			// The incoming tags replace the snapshot's tags wholesale; only the snapshot's
			// Imap_Position is kept.
			var ret = newTags.Fork();
			ret.AddTag("Imap_Position", tmpTagPosition);
			return ret;
		}
		
		int deleteTaskFromMailbox(OzMessageDeliveryTask task)
		{
			var mailboxCopyTask = _mailboxCopy.FirstOrDefault(t => t.ID == task.ID);
			if (mailboxCopyTask == null)
			{
				logError("Cannot delete task from folder because it does not exist.", task);
				return -1;
			}
			_mailboxCopy.Remove(mailboxCopyTask);
			int position;
			if (! int.TryParse(mailboxCopyTask.Message.Tags.GetTag("Imap_Position"), out position) || 
				position < 1)
			{
				logError("IMAP POS tag parse error occured while deleting task.", task);
			}
			return position;
		}
		
		/// <summary>
		/// Example: deleting pre-batch positions 3 and 4 gives 3, then 4 minus one for the recorded
		/// 3, so two "* 3 EXPUNGE" lines are sent.
		/// </summary>
		int getFinalPos(int posOriginal, List<int> expungedPositions)
		{
			var finalPos = posOriginal;
			foreach (int expungedPos in expungedPositions)
			{
				if (finalPos >= expungedPos)
				{
					finalPos--;
				}
			}
			return finalPos;
		}
		
		void updatePositionTags()
		{
			var tasksOrderedByUid = getTasksOrderedByUid();
			addPositionTags(tasksOrderedByUid);
		}
		
		List<OzMessageDeliveryTask> getTasksOrderedByUid()
		{
			return _mailboxCopy.Select().OrderBy(t => CyneTraStrings.ToInt(t.Message.Tags.GetTag("Imap_Uid"))).Query();
		}

		public void Dispose()
		{
			// Only the first call tears down. The fields are nulled, so no other member may be
			// used after disposal.
			if (Interlocked.Increment(ref _disposeCount) != 1)
			{
				return;
			}
			_mailbox.Unsubscribe(this);
			_mailbox = null;
			_mailboxCopy.Clear(false);
			_mailboxCopy = null;
			_updates.Clear();
			_updates = null;
			_session = null;
		}
		
		public void AddTask(OzMessageDeliveryTask task)
		{
			// Only the shared mailbox is changed here; the snapshot is left untouched.
			lock (_mailbox.Sync)
			{
				_mailbox.AddTask(this, task);
			}
		}
		
		public bool UpdateTask(OzMessageDeliveryTask task)
		{
			// A task outside the snapshot counts as success; a task with a pending DELETE is
			// refused with false.
			if (! _mailboxCopy.ContainsKey(task.ID))
			{
				return true;
			}
			lock (_mailbox.Sync)
			{
				if (IsTaskDeleted(task))
				{
					return false;
				}
				_mailboxCopy.UpdateItem(task);
				_mailbox.UpdateTask(this, task);
				// Pending updates for the task are dropped, so this change produces no FETCH line
				// on the next sync.
				removeTaskUpdates(task);
			}
			return true;
		}
		
		public void DeleteTask(IEnumerable<OzMessageDeliveryTask> tasks)
		{
			var anyDeletedFromThisFolder = false;
			foreach (var task in tasks)
			{
				if (tryDeleteTask(task))
				{
					anyDeletedFromThisFolder = true;
				}
			}
			if (! anyDeletedFromThisFolder)
			{
				return;
			}
			// Positions are renumbered once for the whole batch rather than once per task.
			lock (_updateSync)
			{
				updatePositionTags();
			}
		}

		public void DeleteTask(OzMessageDeliveryTask task)
		{
			if (! tryDeleteTask(task))
			{
				return;
			}
			lock (_updateSync)
			{
				updatePositionTags();
			}
		}
		
		bool tryDeleteTask(OzMessageDeliveryTask task)
		{
			// Returns false for tasks not in the snapshot, so the DeleteTask overloads renumber
			// only when something was removed.
			if (! _mailboxCopy.ContainsKey(task.ID))
			{
				return false;
			}
			_mailbox.DeleteTask(this, task);
			_mailboxCopy.Remove(task);
			removeTaskUpdates(task);
			return true;
		}
		
		public bool IsAnyTaskDeleted(OzMessageDeliveryTask[] tasks)
		{
			lock (_updateSync)
			{
				foreach (var t in tasks)
				{
					if (IsTaskDeleted(t))
					{
						return true;
					}
				}
				return false;
			}
		}
		
		public bool IsTaskDeleted(OzMessageDeliveryTask task)
		{
			lock (_updateSync)
			{
				// Only a queued DELETE counts; a task already expunged by a sync has no update
				// left and reports false.
				if (_updates.Where(u => u.Task.ID == task.ID).FirstOrDefault(u => u.MyUpdateType == OzImapMailboxUpdate.UpdateType.DELETE) == null)
				{
					return false;
				}
				return true;
			}
		}
		
		void removeTaskUpdates(OzMessageDeliveryTask task)
		{
			lock (_updateSync)
			{
				_updates.RemoveAll(u => u.Task.ID == task.ID);
			}
		}
		
		public int MaxUid {
			get { return _mailbox.MaxUid; }
		}
		
		public int UidValidity {
			get { return _mailbox.UidValidity; }
		}
		
		public bool UpdateRequired {
			get {
				lock (_updateSync)
				{
					if (_updates.Count == 0)
					{
						return false;
					}
					return true;
				}
			}
		}
		
		public void OnTaskAdded(OzMessageDeliveryTask task)
		{
			OzImapMailboxUpdate update = new OzImapMailboxUpdate(OzImapMailboxUpdate.UpdateType.ADD, task);
			addUpdate(update);
		}

		public void OnTaskUpdated(OzMessageDeliveryTask task)
		{
			OzImapMailboxUpdate update = new OzImapMailboxUpdate(OzImapMailboxUpdate.UpdateType.UPDATE, task);
			addUpdate(update);
		}
		
		public void OnTaskDeleted(OzMessageDeliveryTask task)
		{
			OzImapMailboxUpdate update = new OzImapMailboxUpdate(OzImapMailboxUpdate.UpdateType.DELETE, task);
			addUpdate(update);
		}

		void addUpdate(OzImapMailboxUpdate update)
		{
			lock (_updateSync)
			{
				_updates.Add(update);
			}
			// The event is raised after the lock is released.
			callOnUpdateRequired();
		}
		
		public event EventHandler OnUpdateRequired;
		
		void callOnUpdateRequired()
		{
			OnUpdateRequired.Raise(this);
		}

		void addPositionTags(List<OzMessageDeliveryTask> tasksOrderedByUid)
		{
			for (int i = 0; i < tasksOrderedByUid.Count; i++)
			{
				var task = tasksOrderedByUid[i];
				var shouldBePos = (i + 1).ToString();
				// Only tasks whose tag changes are written back to the snapshot.
				if (task.Message.Tags.GetTag("Imap_Position") != shouldBePos)
				{
					task.Message.Tags.AddTag("Imap_Position", shouldBePos);
					_mailboxCopy.UpdateItem(task);
				}
			}
		}

		void logUpdatedPosition(string posOriginal, string posShouldBe, OzMessageDeliveryTask task)
		{
			if (string.IsNullOrEmpty(posOriginal))
			{
				return;
			}
			OzLogger.Log(OzFramework.LogSource, LogLevel.Trace, "Updating POS tag (" + _mailbox.FolderId + ", " + posOriginal + " -> " + posShouldBe + ") of task " + task.ToString());
		}
		
		public List<string> SyncMailboxNowAll(int maxLineCount = int.MaxValue)
		{
			lock (_updateSync)
			{
				if (_updates.Count == 0)
				{
					return (new List<string>());
				}
				// Takes the oldest maxLineCount updates and leaves the rest queued: 10 pending
				// with a limit of 4 processes 4 and keeps 6. Skipped updates emit no line, so
				// fewer lines may come back.
				if (_updates.Count < maxLineCount)
				{
					maxLineCount = _updates.Count;
				}
				var updates = _updates.GetRange(0, maxLineCount);
				_updates.RemoveRange(0, maxLineCount);
				return (processUpdate(updates));
			}
		}

		public List<string> SyncMailboxNowWithoutExpunges()
		{
			lock (_updateSync)
			{
				if (_updates.Count == 0)
				{
					return (new List<string>());
				}
				// DELETE updates stay queued, so the sequence numbers sent now stay valid until
				// SyncMailboxNowOnlyExpunges or SyncMailboxNowAll reports the expunges.
				var updatesExceptDeletes = 
					_updates.Where(u => u.MyUpdateType != OzImapMailboxUpdate.UpdateType.DELETE).ToList();
				_updates.RemoveAll(u => u.MyUpdateType != OzImapMailboxUpdate.UpdateType.DELETE);
				return (processUpdate(updatesExceptDeletes));
			}
		}

		public List<string> SyncMailboxNowOnlyExpunges()
		{
			lock (_updateSync)
			{
				if (_updates.Count == 0)
				{
					return (new List<string>());
				}
				var updates = _updates.Where(u => u.MyUpdateType == OzImapMailboxUpdate.UpdateType.DELETE).ToList();
				_updates.RemoveAll(u => u.MyUpdateType == OzImapMailboxUpdate.UpdateType.DELETE);
				return (processUpdate(updates));
			}
		}
		
		public OzQuery<OzMessageDeliveryTask> Select()
		{
			return _mailboxCopy.Select();
		}
		
		/// <summary>
		/// Orders numerically by Imap_Uid, the same order that defines sequence positions; Select
		/// applies no order.
		/// </summary>
		public OzQuery<OzMessageDeliveryTask> SelectOrdered()
		{
			return _mailboxCopy.Select().OrderBy(t => CyneTraStrings.ToInt(t.Message.Tags.GetTag("Imap_Uid")));
		}
	}
}
