/*
 * Appends credit events stamped with the current time and prunes the log now and then. About every
 * thousand additions, but at most once an hour, entries older than 110 days are removed.
 */
using System;

namespace Ozeki
{
	/// <summary>
	/// Handles the logging of credit event. Loging credit changing events like adding or taking credits.
	/// </summary>
	public class OzCreditEventManager : OzItemManager<OzCreditEvent>
	{
		public void AddEvent(string source, string eventName, int change, int balance)
		{
			var n = new OzCreditEvent();

			n.DateCreated = OzDateTime.Now;
			n.Creator = source;
			n.Name = eventName;
			n.Change = change;
			n.Balance = balance;

			this.Add(n);

			cleanup();
		}

		DateTime lastCleanup;
		int cleanupCounter;

		void cleanup()
		{
			// Uses the old value, so the calls that see 0 to 999 return and the 1001st call goes
			// on. lastCleanup starts at DateTime.MinValue, so the hour check never blocks the
			// first cleanup.
			if (cleanupCounter++ < 1000)
				return;

			cleanupCounter = 0;

			if (lastCleanup.AddHours(1) > OzDateTime.Now)
				return;

			lastCleanup = OzDateTime.Now;

			cleanupNow();
		}

		void cleanupNow()
		{
			OzLogger.Log(M.LogSource, LogLevel.Info, "[CREDITS] Cleanup. Removing entries older then 110 days from credit event log.");
			this.Remove(x => x.DateCreated.AddDays(110) < OzDateTime.Now);
		}
	}
}
