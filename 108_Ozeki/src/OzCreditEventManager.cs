/*
 * Item manager that stamps, stores and prunes credit events. AddEvent creates and adds a record,
 * then calls cleanup, which throttles cleanupNow so that entries older than 110 days are removed
 * only occasionally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using Ozeki.Common;

namespace Ozeki
{
	public class OzCreditEventManager : OzItemManager<OzCreditEvent>
	{
		//--------------------------------------------------------------------
		#region Helper methods
		//--------------------------------------------------------------------
		public void AddEvent(string source, string eventName, int change, int balance)
		{
			var e = new OzCreditEvent();
			e.DateCreated = OzDateTime.Now;
			e.Creator = source;
			e.Name = eventName;
			e.Change = change;
			e.Balance = balance;
			Add(e);
			cleanup();
		}
		//....................................................................
		DateTime lastCleanup;
		int cleanupCounter;

		private void cleanup()
		{
			// cleanupNow is considered at most once per 1001 AddEvent calls and runs at most once
			// an hour. lastCleanup starts at DateTime's default value, so the first check after
			// the counter is passed always proceeds.
			if (cleanupCounter++ < 1000) return;
			cleanupCounter = 0;
			if (lastCleanup.AddHours(1) > OzDateTime.Now) return;
			lastCleanup = OzDateTime.Now;
			cleanupNow();
		}
		//....................................................................
		private void cleanupNow()
		{
			OzLogger.Log(M.LogSource, LogLevel.Notice,
				"[CREDITS] Cleanup. Removing entries older then 110 days from credit event log.");
			this.Remove(x => x.DateCreated.AddDays(110) < OzDateTime.Now);
		}
		//--------------------------------------------------------------------
		#endregion
		//--------------------------------------------------------------------
	}
}
