using System;

namespace Ozeki
{
	/// <summary>
	/// A EventArgs class that contains additional data for task related events.
	/// </summary>
	public class TaskEventArgs : EventArgs
	{
		/// <summary>
		/// The task which the message refers to.
		/// </summary>
		public OzTask Task { get; private set; }

		/// <summary>
		/// The status message completed by the task.
		/// </summary>
		public string StatusMessage { get; private set; }

		/// <summary>
		/// StatusMessage stays null when this overload is used.
		/// </summary>
		public TaskEventArgs(OzTask task)
		{
			Task = task;
		}

		/// <summary>
		/// Task and StatusMessage are set only here and cannot change afterwards.
		/// </summary>
		public TaskEventArgs(OzTask task, string statusMessage)
		{
			Task = task;
			StatusMessage = statusMessage;
		}
	}
}
