/*
 * Defines the one-time messaging task, its persisted singleton store with unique names, and two
 * controls for repeated tasks. A one-time task waits until its TimeStamp has passed, then sends
 * its message through OzAppScheduler.Out and removes itself from the store. Tasks come either from
 * the form, where the time defaults to one minute ahead, or from a parsed schedule command. The
 * switch writes a repeated task's Enabled flag back through its manager, and the test button runs
 * the task's test send.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Base;
using System.Linq.Expressions;
using Ozeki.Common;
using Ozeki.Extension.Business;
using Ozeki.GPC;

namespace Ozeki
{
    [DataContract(Name = "OzOneTimeTask", Namespace = "Ozeki"), OzA_NiceTypeName("One time task"), OzA_Icon("ScheduledEnvelope_top_menu.svg")]
    [OzA_FormHeader(DescriptionLabel = "Creates a one time messaging task, which must be routed to a connection in Ozeki 10. (You can find the routing table on the Control Panel.)")]
    public class OzOneTimeTask : OzManagedItemWithName
    {
        private static readonly object _sync = new object();

        [DataMember]
        [OzA_Order]
        [OzA_Export("TaskName", 1), OzA_ComboOption, OzA_List("Task name")]
        [OzA_NiceTypeName("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Task name", Label = "Name", TabPage = "General", GroupBox = "Name")]
        public override string Name { get { return base.Name; } set { base.Name = value; } }

        [DataMember]
        [OzA_Form("To connection", Type = typeof(OzGPC_TextBox), CSSStyle = "width: 250px", GroupBox = "Message", TabPage = "General", Nullable = true, Description = "When the time is appropriate the following message will be sent to the selected connection.")]
        [OzA_Export("ToConnection", 2), OzA_List("To connection")]
        public string ToConnection { get; set; }

        [DataMember]
        [OzA_Form("To address", TabPage = "General", GroupBox = "Message", CSSStyle = "width: 250px",
           Popup = "The To address is optional. You may put a phone number or e-mail message here.")]
        [OzA_Export("ToAddress", 3), OzA_List("To address")]
        public string ToAddress { get; set; }

        [DataMember]
        [OzA_Form("Message text", TabPage = "General", GroupBox = "Message", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "", "", "", 4, 32 }, LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 250px")]
        [OzA_Export("MessageText", 4), OzA_List("Message text")]
        public string MessageText { get; set; }

        [DataMember]
        [OzA_List("Time stamp")]
        [OzA_Export("Timestamp", 5)]
        [OzA_Form("Time stamp", Type = typeof(OzGPC_DateTimePicker), GroupBox = "Date", TabPage = "General", Description = "Execute this task at")]
        public DateTime TimeStamp { get; set; }

        public OzOneTimeTask()
        {
            this.TimeStamp = DateTime.Now.AddMinutes(1);
        }

        /// <summary>
        /// The values come from ScheduleStringParser: name, message, and, only when exactly four
        /// parts are given, connection and address. With three parts, for example, the third is
        /// dropped and the scheduler's own ID becomes the connection.
        /// </summary>
        public OzOneTimeTask(List<string> values, DateTime date)
        {
            this.Name = values[0];
            this.MessageText = values[1];
            if (values.Count == 4)
            {
                this.ToConnection = values[2];
                this.ToAddress = values[3];
            }
            else
            {
                this.ToConnection = OzAppScheduler.Instance.ID;
            }
            this.TimeStamp = date;
        }

        /// <summary>
        /// Does nothing until the current time reaches TimeStamp. OnTimeExecute calls this every
        /// minute, so a task fires on the first pass at or after its time. The static lock keeps
        /// one call's send and removal together against other Execute calls.
        /// </summary>
        public void Execute()
        {
            DateTime time = this.TimeStamp;
            if (DateTime.Now < time)
            {
                return;
            }
            lock (_sync)
            {
                OzAppScheduler.Instance.Out(this);
                OzOneTimeTaskManager.Instance.Remove(this);
            }
        }
    }

    public class OzOneTimeTaskManager : OzItemManager<OzOneTimeTask>
    {
        private static OzOneTimeTaskManager _instance;
        private static readonly object _sync = new object();

        public static OzOneTimeTaskManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzOneTimeTaskManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzOneTimeTaskManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzOneTimeTask), this, true);
            this.AddConstraint_UniqueName();

            this.MakePersistent(OzAppScheduler.Instance);
        }
    }

    /// <summary>
    /// Switch bound to a repeated task: it starts from the task's Enabled value, and on each change
    /// it writes the new state and saves it with MasterUpdate.
    /// </summary>
    public class OzGPC_TaskSwitch : OzGPC_SwitchButton
    {
        public OzGPC_TaskSwitch(OzRepeatedTask task)
        {
            _task = task;
            IsChecked = _task.Enabled;
        }

        private OzRepeatedTask _task;

        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);

            if(_task == null)
            {
                return;
            }
            _task.Enabled = IsChecked;
            OzRepeatedTaskManager.Instance.MasterUpdate(_task);
        }
    }

    public class OzGPC_TaskTestButton : OzGPC_Button
    {
        /// <summary>
        /// The client script stops the click from propagating and shows a confirmation alert, while
        /// the server-side click runs the task's test send.
        /// </summary>
        public OzGPC_TaskTestButton(OzRepeatedTask task)
            : base("Test")
        {
            this.JS.Script.OnClick.Function.IsStopPropagation = true;
            this.JS.Script.OnClick.Function.Custom += " alert('The message associated with the task has been sent!', 'Task test');";
            _task = task;
        }

        private OzRepeatedTask _task = null;
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            _task.TaskTest();
            return base.CallOnClick(e);
        }
    }
}
