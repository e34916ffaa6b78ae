/*
 * Keeps a list of the connections whose power host carries the credits power, as an alarm that can
 * be started and stopped. Start hooks the connection manager's item-count event and fills the
 * list. Each count change empties and refills the list under the same lock. Stop unhooks the event
 * and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Credits low", ShortName = "Credits low")]
	[OzA_Icon("OzIcon_business_and_people/061-money.svg")]
	[OzA_Description("The low credit event handler sends a message when the credits of a user goes below a certain threshold")]
	[DataContract(Name = "OzAlarmEventHandler_CreditsLow", Namespace = "Ozeki")]
	internal class OzAlarmEventHandler_CreditsLow : OzAlarm
	{
		//===================================================== START LOGIC

		#region Start / stop

		bool _isStarted;

		#endregion

		//===================================================== CRITICAL LOGIC

		protected bool IsConnectionMonitored(OzC c)
		{
			return c.PowerHost.HasPower<OzPowerCredits>();
		}

		public override void Start()
		{
			// Checked once outside the lock to skip locking when already started, and again inside
			// so two concurrent callers cannot both subscribe and add the handler twice.
			if (_isStarted)
				return;

			lock (this)
			{
				if (_isStarted)
					return;

				OzConnectionManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;
				subscribeConnectionErrors();

				_isStarted = true;
			}
		}

		public override void Stop()
		{
			// Same double check as Start, so the handler is removed and the list cleared only
			// once.
			if (!_isStarted)
				return;

			lock (this)
			{
				if (!_isStarted)
					return;

				OzConnectionManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;
				unsubscribeConnectionErrors();

				_isStarted = false;
			}
		}

		#region Subscription

		/// <summary>
		/// Created on first use, so the list exists even if field initializers did not run, as is
		/// the case when DataContractSerializer creates the object.
		/// </summary>
		List<OzC> _monitoredCs => __monitoredCs ?? (__monitoredCs = new List<OzC>());
		List<OzC> __monitoredCs;

		/// <summary>
		/// Adds matching connections without checking for duplicates, so the list is cleared
		/// before each rescan.
		/// </summary>
		void subscribeConnectionErrors() { foreach (var c in OzConnectionManager.Instance.Select().Where(c => IsConnectionMonitored(c)).Query()) { _monitoredCs.Add(c); } }
		void unsubscribeConnectionErrors() { var l = _monitoredCs.ToList(); foreach (var c in l) { } _monitoredCs.Clear(); }

		/// <summary>
		/// Runs when connections are added or removed. It locks on the same object as Start and
		/// Stop, so a rescan cannot interleave with them.
		/// </summary>
		private void Instance_OnItemCountChanged(object sender, System.EventArgs e)
		{
			lock (this)
			{
				unsubscribeConnectionErrors();
				subscribeConnectionErrors();
			}
		}
		#endregion
	}


}
