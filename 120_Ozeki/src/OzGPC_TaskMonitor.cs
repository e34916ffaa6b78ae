using System.Collections.Generic;
using System.Linq;
using Ozeki.GUI.Elements;

namespace Ozeki
{
    /// <summary>
    /// Displays the tasks in the taskbar.
    /// </summary>
    public class OzGPC_TaskMonitor : OzGPC_List
    {
        /// <summary>
        /// The user's session ID.
        /// </summary>
        string _sessionID;

        /// <summary>
        /// Store the authenticated user's username when the Desktop loads.
        /// </summary>
        string _userID;

        /// <summary>
        /// Overrides the base HeadElements method and adds script and stylesheet references.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> res = base.HeadElements();

            res.Add(new OzHtmlHead_CSS("TaskButton.css"));
            res.Add(new OzHtmlHead_Script("TaskButton.js"));

            return res;
        }
        /// <summary>
        /// Constructor of a TaskMonitor object.
        /// </summary>
        public OzGPC_TaskMonitor()
        {
            // Listens to application instances for every session; AddTask and RemoveTask keep only
            // those of the current session.
            Orientation = OzListItemType.Vertical;

            AddClass("OzTaskMonitor");

            // Register event handlers.
            OzApplicationInstance_Manager.Instance.OnItemAdded += Task_OnItemAdded;
            OzApplicationInstance_Manager.Instance.OnItemDeleted += Task_OnItemDeleted;
        }

        void Task_OnItemAdded(object sender, OzEventArgs<OzApplicationInstance> e)
        {
            OzApplicationInstance task = e.Item;
            SelectTask(task, true);
        }

        void Task_OnItemDeleted(object sender, OzEventArgs<OzApplicationInstance> e)
        {
            RemoveTask(e.Item);
        }

        /// <summary>
        /// Selects a task in the taskbar. If it is not already in taskbar, it is added.
        /// </summary>
        /// <param name="task">The task to select.</param>
        void SelectTask(OzApplicationInstance task, bool isRefresh = true)
        {
            // Adds each task only once; a task that already has a button is left alone.
            OzGPC_TaskButton button = FindTaskButton(task);
            if (button == null)
            {
                AddTask(task, isRefresh);
            }
        }

        /// <summary>
        /// Adds a new task to the task-monitor.
        /// </summary>
        /// <param name="task">The task to add.</param>
        void AddTask(OzApplicationInstance task, bool isRefresh = true)
        {
            // Ignores null tasks and tasks from other sessions, including all tasks before the
            // first IndexB sets the session.
            if (task == null || task.SessionID != _sessionID ) return;

            if (!canViewApp(task)) return;

            OzGPC_TaskButton taskButton = CreateTaskButton(task);
            
            Add<OzGPC_TaskButton>(taskButton);

            if (isRefresh)
                this.Refresh();
        }

        bool canViewApp(OzApplicationInstance task)
        {
            // With no user yet or no executing app, the task is shown without a permission check.
            if (string.IsNullOrEmpty(_userID) || (task.ExecutingApp == null)) return true;
            return task.ExecutingApp.AppSitemap.CanView(_userID);
        }

        /// <summary>
        /// Creates a task button.
        /// </summary>
        /// <returns>A new <c>OzGPC_TaskButton</c> instance.</returns>
        OzGPC_TaskButton CreateTaskButton(OzApplicationInstance task)
        {
            if (task.InstanceType == OzApplicationInstanceType.Connection)
                return new OzGPC_TaskButton_Connection(task);

            return new OzGPC_TaskButton(task);
        }

        /// <summary>
        /// Removes a task from the task-bar.
        /// </summary>
        /// <param name="task">The task to delete.</param>
        void RemoveTask(OzApplicationInstance task)
        {
            if (task == null || task.SessionID != _sessionID)
            {
                return;
            }

            OzGPC_TaskButton taskButton = FindTaskButton(task);
            if (taskButton == null)
            {
                return;
            }

            // The refresh pushes the removal to the page, since this runs from an event after
            // load.
            Remove(taskButton, true);
            this.Refresh();
        }

        /// <summary>
        /// Finds a taskButton with a given task-id.
        /// </summary>
        /// <param name="task">The task of the requested button.</param>
        /// <returns>The task-button with the given task.</returns>
        OzGPC_TaskButton FindTaskButton(OzApplicationInstance task)
        {
            foreach (OzGPC v in this.ItemsCopy)
            {
                OzGPC_TaskButton current = v as OzGPC_TaskButton;
                // Assumes every item is a task button, which holds while only AddTask adds items.
                if (current.Task == task)
                {
                    return current;
                }
            }

            return null;
        }

        public override void IndexB(OzHttpRequestParams requestParams)
        {
            if (_userID != requestParams.Session.UserID)
            {
                _userID = requestParams.Session.UserID;
            }

            // When the session changes, the list is cleared and rebuilt from that session's tasks,
            // without a refresh because the page is being rendered.
            if (_sessionID != requestParams.Session.ID)
            {
                _sessionID = requestParams.Session.ID;
                Clear(true);

                foreach (OzApplicationInstance task in OzApplicationInstance_Manager.Instance
                    .Select()
                    .Where(x => x.SessionID == _sessionID)
                    .Query())
                {
                    SelectTask(task, false);
                }
            }

            base.IndexB(requestParams);
        }

        #region Disposing resources

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

                // Unregister the event handlers.
                OzApplicationInstance_Manager.Instance.OnItemAdded -= Task_OnItemAdded;
                // Must be unsubscribed, or the process-wide manager keeps this monitor and calls
                // into it after disposal.
                OzApplicationInstance_Manager.Instance.OnItemDeleted -= Task_OnItemDeleted;

                base.Dispose();
            }
        }
        #endregion
    }
}
