/*
 * Alarm that, while started, keeps a list of the connections that hold the credits power and
 * rebuilds it whenever the connection manager's item count changes. Start subscribes to that
 * change event and fills the list, and Stop unsubscribes and empties it. Start, Stop and the
 * change handler all do their work under a lock on the instance. _isStarted makes a repeated Start
 * or Stop call do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using Ozeki.Common;
using System.Runtime.Serialization;
namespace Ozeki
{
	[OzA_NiceTypeName("Credits low", ShortName = "Credits low")]
	[OzA_Icon("OzIcon_business_and_people/061-money.svg")]
    [OzA_Description("The low credit event handler sends a message when the credits of a user goes below a certain threshold")]
	[DataContract(Name="OzAlarmEventHandler_CreditsLow", Namespace="Ozeki")]
	class OzAlarmEventHandler_CreditsLow : OzAlarm
	{
		//--------------------------------------------------------------------
		#region Member variables, properties
		//--------------------------------------------------------------------
		private bool _isStarted = false;
		/// <summary>
		/// Backing field for _monitoredCs. It is created on first access, so reading through the
		/// property never gives null.
		/// </summary>
		private List<OzC> __monitoredCs;
		private List<OzC> _monitoredCs { get { return __monitoredCs ?? (__monitoredCs = new List<OzC>()); } }
		protected bool IsConnectionMonitored(OzC c)
		{
			var ret = c.PowerHost.HasPower<OzPowerCredits>();
			return ret;
		}
		//--------------------------------------------------------------------
		#endregion
		//--------------------------------------------------------------------
		//--------------------------------------------------------------------
		#region OzAlarm members
		//--------------------------------------------------------------------
		//....................................................................
		public override void Start()
		{
			if (_isStarted) return;
			lock (this)
			{
				if (_isStarted) return;

				OzConnectionManager.Instance.OnItemCountChanged += new EventHandler<EventArgs>(Instance_OnItemCountChanged);
				subscribeConnectionErrors();

				_isStarted = true;
			}
		}
		//....................................................................
		public override void Stop()
		{
			if (!_isStarted) return;
			lock (this)
			{
				if (!_isStarted) return;

				// Removing a newly built delegate works because delegates compare equal when they
				// wrap the same method on the same target.
				OzConnectionManager.Instance.OnItemCountChanged -= new EventHandler<EventArgs>(Instance_OnItemCountChanged);
				unsubscribeConnectionErrors();

				_isStarted = false;
			}
		}
		//........................................................................
		#endregion
		//--------------------------------------------------------------------
		#region Helper methods
		//--------------------------------------------------------------------
		private void subscribeConnectionErrors()
		{
			List<OzC> cs = OzConnectionManager.Instance.Select().Where(c => IsConnectionMonitored(c)).Query();
			foreach (OzC c in cs)
			{
				_monitoredCs.Add(c);
			}
		}
		//....................................................................
		private void unsubscribeConnectionErrors()
		{
			_monitoredCs.Clear();
		}
		//................................................................
		void Instance_OnItemCountChanged(object sender, EventArgs e)
		{
			// Clearing and refilling under the same lock as Start and Stop keeps the list matching
			// the current connections. For example, when a connection with the credits power is
			// added, the next count change puts it in the list.
			lock (this)
			{
				unsubscribeConnectionErrors();
				subscribeConnectionErrors();
			}
		}
		#endregion
	}
}
