/*
 * A named, persisted item that sends a message on a schedule. It holds the target connection, an
 * optional address and text, lists of minutes, hours, days of month, months and weekdays, and
 * optional include and exclude calendar day types. Execute walks the minutes from the last check
 * time up to the current time under a lock, and TaskExecuteAt decides for each minute whether to
 * send. Sending passes the task to the scheduler app's output and pushes an update through the
 * manager. The task subscribes to day-type updates when it is loaded or created, and unsubscribes
 * when it is disposed.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[OzA_NiceTypeName("Repeated Task")]
[DataContract(Name = "OzRepeatedTask", Namespace = "Ozeki")]
[OzA_Icon("ScheduledEnvelope_top_menu.svg")]
[OzA_FormHeader(DescriptionLabel = "Creates a periodic messaging task, which must be routed to a connection in Ozeki 10. (You can find the routing table on the Control Panel.)")]
public class OzRepeatedTask : OzManagedItemWithName
{
	private string _connectionID;

	/// <summary>
	/// DateTime.MinValue here means the task has not been executed yet. This field is written
	/// through the LastExecutionTime setter, and TaskExecuteAt compares it only to the minute.
	/// </summary>
	private DateTime _lastExecutionTime;

	/// <summary>
	/// The lock is static, so it is shared by every task instance, and Execute calls on different
	/// tasks run one at a time.
	/// </summary>
	private static readonly object _sync = new object();


	[OzA_Order]
	[DataMember]
	[OzA_Export("TaskName", 1)]
	[OzA_ComboOption]
	[OzA_List("Task name")]
	[OzA_NiceTypeName("Name")]
	[OzA_Validator(typeof(OzValidator_NotEmpty))]
	[OzA_Form("Task name", Label = "Name", TabPage = "General", GroupBox = "Name")]
	public override string Name
	{
		get
		{
			return base.Name;
		}
		set
		{
			base.Name = value;
		}
	}

	[DataMember]
	[OzA_Export("Enable", 12)]
	public bool Enabled { get; set; }

	[DataMember]
	[OzA_Export("ToConnection", 2)]
	[OzA_List("To connection")]
	[OzA_Form("To connection", Type = typeof(OzGPC_TextBox), CSSStyle = "width: 250px", GroupBox = "Message", TabPage = "General", Nullable = true, Description = "When the time is appropriate the following message will be sent to the following connection.")]
	public string ToConnection { get; set; }

	[DataMember]
	[OzA_Export("ToAddress", 3)]
	[OzA_Form("To address", TabPage = "General", GroupBox = "Message", CSSStyle = "width: 250px", Popup = "The To address is optional. You may put a phone number or e-mail message here.")]
	[OzA_List("To address")]
	public string ToAddress { get; set; }

	[DataMember]
	[OzA_Export("MessageText", 4)]
	[OzA_Form("Message text", TabPage = "General", GroupBox = "Message", Type = typeof(OzGPC_TextArea), InitParameters = new object[5] { "", "", "", 4, 32 }, LabelPosition = OzA.LabelPosition.Above, CSSStyle = "width: 250px")]
	[OzA_List("Message text")]
	public string MessageText { get; set; }

	/// <summary>
	/// Entries are compared with the schedule values written as plain decimal strings. For example,
	/// "5" matches minute 5, but "05" never matches. In TaskExecuteAt, an empty list matches any
	/// value.
	/// </summary>
	[DataMember]
	[OzA_Export("Minutes", 5)]
	[OzA_Validator(typeof(OzValidator_NotEmpty))]
	[OzA_Form("Minutes", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_Minutes), GroupBox = "Minutes", Description = "Execute this task in the following minute(s). (Check at least one minute)", GroupBoxHidden = true)]
	public OzStringList Minutes { get; set; }

	[DataMember]
	[OzA_Export("Hours", 6)]
	[OzA_Form("Hours", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_Hours), GroupBox = "Hours", Description = "Execute this task in the following hour(s). (Leave empty for every hour)", GroupBoxHidden = true)]
	public OzStringList Hours { get; set; }

	[DataMember]
	[OzA_Export("DayOfMonth", 7)]
	[OzA_Form("Day of month", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_DayOfMonth), GroupBox = "Day of month", Description = "Execute this task in the following day(s) of the month. (Leave empty for every day)", GroupBoxHidden = true)]
	public OzStringList DayOfMonth { get; set; }

	[DataMember]
	[OzA_Export("Months", 8)]
	[OzA_Form("Months", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_Months), GroupBox = "Months", Description = "Execute this task in the following month(s). (Leave empty for every month)", GroupBoxHidden = true)]
	public OzStringList Months { get; set; }

	/// <summary>
	/// Entries are compared with System.DayOfWeek.ToString(), so they must be enum names such as
	/// "Monday".
	/// </summary>
	[DataMember]
	[OzA_Export("DayOfWeek", 9)]
	[OzA_Form("Day of week", TabPage = "General", Type = typeof(OzGPC_CheckBoxList_DayOfWeek), GroupBox = "Day of week", Description = "Execute this task in the following day(s) of the week. (Leave empty for every day)", GroupBoxHidden = true)]
	public OzStringList DayOfWeek { get; set; }

	/// <summary>
	/// This is the serialized form of ExcludeDay. The getter gives an empty string when no day type
	/// is set. The setter looks the ID up in the day-type manager and ignores null or empty values,
	/// so it never clears an ExcludeDay that is already set.
	/// </summary>
	[DataMember]
	[OzA_Export("ExcludeDay", 10)]
	public string ExcludeDayID
	{
		get
		{
			if (ExcludeDay == null)
			{
				return string.Empty;
			}
			return ExcludeDay.ID;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				ExcludeDay = OzCalendarDayTypeManager_TaskScheduler.Instance[value];
			}
		}
	}

	[OzA_Form("ExcludeDay", Type = typeof(OzGPC_ComboBoxDay), TabPage = "General", GroupBox = "Exclude", Description = "Do not excute this task on", Label = "Days", GroupBoxHidden = true)]
	public OzCalendarDayType ExcludeDay { get; set; }

	/// <summary>
	/// This mirrors ExcludeDayID for IncludeDay, with the same lookup and the same rule that null
	/// or empty values are ignored.
	/// </summary>
	[DataMember]
	[OzA_Export("IncludeDay", 11)]
	public string IncludeDayID
	{
		get
		{
			if (IncludeDay == null)
			{
				return string.Empty;
			}
			return IncludeDay.ID;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				IncludeDay = OzCalendarDayTypeManager_TaskScheduler.Instance[value];
			}
		}
	}

	[OzA_Form("IncludeDay", Type = typeof(OzGPC_ComboBoxDay), TabPage = "General", GroupBox = "Include", Description = "Excute this task on", Label = "Days", GroupBoxHidden = true)]
	public OzCalendarDayType IncludeDay { get; set; }

	/// <summary>
	/// Data is stored as the formatted text. If TryParse fails, for example on "Not yet executed.",
	/// it sets the field to DateTime.MinValue, so that text round-trips back to the never-executed
	/// state.
	/// </summary>
	[DataMember(Name = "Last execution")]
	[OzA_List("Last execution")]
	public string LastExecutionTime
	{
		get
		{
			if (_lastExecutionTime == DateTime.MinValue)
			{
				return "Not yet executed.";
			}
			return _lastExecutionTime.ToString("yyyy.MM.dd HH:mm");
		}
		set
		{
			DateTime.TryParse(value, out _lastExecutionTime);
			CallOnPropertyChanged("Last execution");
		}
	}

	/// <summary>
	/// Switch and TestButton return the task itself, so the list columns can show a switch and a
	/// test button bound to this task.
	/// </summary>
	[OzA_List("Enable", Type = typeof(OzGPC_TaskSwitch))]
	public OzRepeatedTask Switch => this;

	[OzA_List("Test", Type = typeof(OzGPC_TaskTestButton))]
	public OzRepeatedTask TestButton => this;


	protected override void InitLoadedOrCreated(OzCreateAction createAction)
	{
		base.InitLoadedOrCreated(createAction);
		this.M.LogSource = OzAppScheduler.Instance.LogSource;
		// This subscription is removed in SafeDispose.
		OzCalendarDayTypeManager_TaskScheduler.Instance.OnItemUpdated += Instance_OnItemUpdated;
	}

	/// <summary>
	/// The items are compared by reference. If the updated day type is the one used for include,
	/// exclude or both, it is assigned again and MasterUpdate runs once.
	/// </summary>
	private void Instance_OnItemUpdated(object sender, OzEventArgs<OzCalendarDayType> e)
	{
		bool typeChanged = false;
		OzCalendarDayType item = e.Item;
		if (item == IncludeDay)
		{
			IncludeDay = item;
			typeChanged = true;
		}
		if (item == ExcludeDay)
		{
			ExcludeDay = item;
			typeChanged = true;
		}
		if (typeChanged)
		{
			OzRepeatedTaskManager.Instance.MasterUpdate(this);
		}
	}

	public OzRepeatedTask()
	{
		this.M.LogSource = OzAppScheduler.Instance.LogSource;
		Enabled = true;
	}

	/// <summary>
	/// The range includes LastCheckTime but excludes CurrentTime, and the seconds of LastCheckTime
	/// are kept. For example, 10:00:30 to 10:03:00 checks 10:00:30, 10:01:30 and 10:02:30. The loop
	/// stops at the first minute that returns true.
	/// </summary>
	private void TaskExecute(DateTime LastCheckTime, DateTime CurrentTime)
	{
		for (DateTime dateTime = LastCheckTime; dateTime < CurrentTime; dateTime = dateTime.AddMinutes(1.0))
		{
			if (TaskExecuteAt(dateTime))
			{
				break;
			}
		}
	}

	private bool TaskExecuteAt(DateTime time)
	{
		// Both times are compared as formatted text to the minute. Returning true ends the scan,
		// so nothing is sent in this call.
		if (_lastExecutionTime.ToString("yyyy.MM.dd HH:mm") == time.ToString("yyyy.MM.dd HH:mm"))
		{
			OzLogger.Log(OzAppScheduler.Instance.SchedulerLogSource, LogLevel.Info, "This task was already executed (" + time.ToString() + ")! " + ToString());
			return true;
		}
		List<OzCalendarDay> list = OzCalendarDayManager_TaskScheduler.Instance.Select().Query();
		// An exclusion needs a calendar entry for this date (yyyy.MM.dd) that lists the ExcludeDay
		// ID. The check runs before the schedule and the include rule, so an excluded date never
		// sends. Returning false lets the scan go on to the next minute.
		if (list.Exists((OzCalendarDay day) => day.Day.Equals(time.ToString("yyyy.MM.dd")) && ExcludeDay != null && day.DayType.Exists((string x) => x.Equals(ExcludeDay.ID))))
		{
			OzLogger.Log(OzAppScheduler.Instance.SchedulerLogSource, LogLevel.Info, "Not executing, becuase today is an excluded day (" + time.ToString() + "). " + ToString());
			return false;
		}
		int minute = time.Minute;
		int hour = time.Hour;
		int dayofmonth = time.Day;
		int month = time.Month;
		System.DayOfWeek dayOfWeek = time.DayOfWeek;
		// Example: at 14:05 on a Monday, with Minutes {"5"}, Hours empty and DayOfWeek {"Monday"},
		// every list matches, provided the month and day-of-month lists are empty or match too.
		bool dayOfWeekMatches = ((DayOfWeek.Count != 0) ? DayOfWeek.Exists((string x) => x == dayOfWeek.ToString()) : true);
		bool monthMatches = ((Months.Count != 0) ? Months.Exists((string x) => x == month.ToString()) : true);
		bool dayOfMonthMatches = ((DayOfMonth.Count != 0) ? DayOfMonth.Exists((string x) => x == dayofmonth.ToString()) : true);
		bool hourMatches = ((Hours.Count != 0) ? Hours.Exists((string x) => x == hour.ToString()) : true);
		bool minuteMatches = ((Minutes.Count != 0) ? Minutes.Exists((string x) => x == minute.ToString()) : true);
		if (dayOfWeekMatches && monthMatches && dayOfMonthMatches && hourMatches && minuteMatches)
		{
			OzLogger.Log(OzAppScheduler.Instance.SchedulerLogSource, LogLevel.Info, "Executing (" + time.ToString() + "). " + ToString());
			SendTaskOut(time);
			return true;
		}
		// This is the fallback used when the schedule did not match. The date needs a calendar
		// entry that lists the IncludeDay ID. On such a date, the month, day-of-month and weekday
		// lists are ignored, but the hour and minute must still match.
		if (!list.Exists((OzCalendarDay day) => day.Day.Equals(time.ToString("yyyy.MM.dd")) && IncludeDay != null && day.DayType.Exists((string x) => x.Equals(IncludeDay.ID))))
		{
			return false;
		}
		if (!hourMatches || !minuteMatches)
		{
			return false;
		}
		OzLogger.Log(OzAppScheduler.Instance.SchedulerLogSource, LogLevel.Info, "Executing, because today is an included day (" + time.ToString() + "). " + ToString());
		SendTaskOut(time);
		return true;
	}

	private void SendTaskOut(DateTime time)
	{
		OzAppScheduler.Instance.Out(this, time);
		OzRepeatedTaskManager.Instance.MasterUpdate(this);
	}

	/// <summary>
	/// When Enabled is false, this does nothing.
	/// </summary>
	public void Execute(DateTime LastCheckTime, DateTime CurrentTime)
	{
		if (Enabled)
		{
			lock (_sync)
			{
				TaskExecute(LastCheckTime, CurrentTime);
			}
		}
	}

	/// <summary>
	/// Sends the message at once for the current time. It skips the Enabled flag, the schedule, the
	/// include and exclude days, and the last-execution check.
	/// </summary>
	public void TaskTest()
	{
		OzAppScheduler.Instance.Out(this, OzDateTime.Now);
		OzRepeatedTaskManager.Instance.MasterUpdate(this);
	}

	protected override void SafeDispose()
	{
		OzCalendarDayTypeManager_TaskScheduler.Instance.OnItemUpdated -= Instance_OnItemUpdated;
		base.SafeDispose();
	}

	/// <summary>
	/// The log lines in TaskExecuteAt use this text. The address part appears only when ToAddress
	/// is not empty.
	/// </summary>
	public override string ToString()
	{
		if (!string.IsNullOrEmpty(ToAddress))
		{
			return Name + "; " + ToConnection + " (" + ToAddress + ") -> " + MessageText;
		}
		return Name + "; " + ToConnection + " -> " + MessageText;
	}
}
