/*
 * Shows a scrolling log of compile output. Each Append method turns its non-empty strings into
 * labels styled by kind (error, event, message or result). It adds them to an inner list capped at
 * 100 entries, then refreshes the list once per call. The constructor creates that list with a
 * "Ready." label and a load script that scrolls to the bottom; Dispose releases it under the lock.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzGPC_CompileConsole : OzGPC_List_FullWidth
{
	private OzGPC_List _consoleLog;

	public OzGPC_CompileConsole()
	{
		AddClass("compileConsolse");
		_consoleLog = new OzGPC_List
		{
			ItemDistance = "0"
		};
		_consoleLog.Add_Label("Ready.");
		_consoleLog.OnLoad += " ConsoleScrollToBottom('" + ID + "');";
		_consoleLog.SocketLinkEnabled = true;
		Add(_consoleLog);
	}

	protected override List<OzHtmlHead> HeadElements()
	{
		return new List<OzHtmlHead>
		{
			new OzHtmlHead_CSS("CompileConsole.css"),
			new OzHtmlHead_Script("CompileConsole.js")
		};
	}

	public void ClearErrors()
	{
		_consoleLog.Clear();
	}

	public void AppendErrors(List<string> eventLogEntries)
	{
		foreach (string eventLogEntry in eventLogEntries)
		{
			appendConsoleLine(eventLogEntry, "compileConsolseErrorLabel");
		}
		refreshLog();
	}

	private void refreshLog()
	{
		_consoleLog.Refresh();
	}

	public void AppendEvents(List<string> eventLogEntries)
	{
		foreach (string eventLogEntry in eventLogEntries)
		{
			appendConsoleLine(eventLogEntry, "compileConsolseEventLabel");
		}
		refreshLog();
	}

	public void AppendAppMessages(string eventLogEntry)
	{
		appendConsoleLine(eventLogEntry, "compileConsolseMessageLabel");
		refreshLog();
	}

	public void AppendAppMessages(List<string> eventLogEntries)
	{
		foreach (string eventLogEntry in eventLogEntries)
		{
			appendConsoleLine(eventLogEntry, "compileConsolseMessageLabel");
		}
		refreshLog();
	}

	public void AppendResults(List<string> eventLogEntries)
	{
		foreach (string eventLogEntry in eventLogEntries)
		{
			appendConsoleLine(eventLogEntry, "compileConsolseResultLabel");
		}
		refreshLog();
	}

	private void appendConsoleLine(string line, string style)
	{
		// Null or empty lines are dropped, so a batch of only blanks still refreshes the log but
		// adds nothing.
		if (!string.IsNullOrEmpty(line))
		{
			OzGPC_Label label = new OzGPC_Label(line);
			label.AddClass(style);
			displayLabel(label);
		}
	}

	private void displayLabel(OzGPC_Label label)
	{
		_consoleLog.Add(label);
		// Removes the oldest entries from the front until 100 remain; for example, adding a 101st
		// label at start-up drops the initial "Ready." label.
		while (_consoleLog.Model.Count > 100)
		{
			_consoleLog.Model.RemoveAt(0);
		}
	}

	public override void Dispose()
	{
		if (IsDisposed)
		{
			return;
		}

		// IsDisposed is checked again inside the lock so two concurrent calls cannot both dispose
		// the inner list.
		lock (SYNC)
		{
			if (IsDisposed)
			{
				return;
			}
			if (_consoleLog != null)
			{
				_consoleLog.Dispose();
				_consoleLog = null;
			}
			base.Dispose();
		}
	}
}
