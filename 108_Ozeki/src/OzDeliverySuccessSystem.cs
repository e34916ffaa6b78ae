/*
 * Singleton that periodically resubmits messages sitting in users' rejected outgoing queues. Start
 * reads OzConf_DeliverySuccessSettings and, if retries are enabled, schedules sendFailed on a
 * background thread with a three-minute interval; configuration updates start or stop it. Each
 * pass picks eligible users and applications and filters their rejected tasks by age, try count
 * and whether a suitable connection is Connected. It then tags each task with a new try count and
 * hands it back to the outbox. The _inprogress flag and a lock keep passes from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki;
using Ozeki.Common;

namespace Ozeki
{
    public class OzDeliverySuccessSystem
	{
		static readonly private object sync = new object();
		static private OzDeliverySuccessSystem _instance;

		OzConf_DeliverySuccessSettings _config;
		public OzLogSource LogSource;
		OzHeartBeatEntry hbe;

        object _lockResubmitOnTimer;

		bool _inprogress;
		bool _started;

		//------------------------------------------------------------------------------------
		#region Startup and shutdown
		//------------------------------------------------------------------------------------
		public static OzDeliverySuccessSystem Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (sync)
					{
						// Checked again inside the lock, so two threads that both saw null create
						// only one instance.
						if (_instance == null) _instance = new OzDeliverySuccessSystem();
					}
				}
				return _instance;
			}
		}
		//........................................................................
		OzConf_DeliverySuccessSettings Config
		{
			get
			{
				if (_config != null) return _config;
				lock (this)
				{
					if (_config != null) return _config;

                    // The configuration is loaded only on first use, so the OnUpdated handler is
                    // attached once per instance.
                    _config = OzConfigManager.Instance.Select<OzConf_DeliverySuccessSettings>(OzConf_DeliverySuccessSettings.ConfigurationName, out _);

                    _config.OnUpdated += new EventHandler<OzArgsItemUpdate>(_config_OnUpdated);
					return _config;
				}
			}
		}
		//........................................................................
		void _config_OnUpdated(object sender, OzArgsItemUpdate e)
		{
			// Only transitions are acted on: enabling while stopped starts the timer, and
			// disabling while started stops it. Other updates leave the state as it is, and new
			// limit values are read live through Config.
			if (!_started && _config.EnableSendRetries)
			{
				Start();
				return;
			}
			if (_started && !_config.EnableSendRetries)
			{
				Stop();
				return;
			}
		}
		//........................................................................
		public void Start()
		{
			// Returns without setting _started when retries are disabled, so a later update that
			// enables them can still start the system.
			if (!Config.EnableSendRetries) return;
			_started = true;
			StartResubmitTimer();
		}
		//........................................................................
		public void Stop()
		{
			if (!_started) return;
			StopResubmitTimer();
			_started = false;
		}
		//........................................................................
		#endregion
		//------------------------------------------------------------------------------------

		//------------------------------------------------------------------------------------
		#region Timer
		//------------------------------------------------------------------------------------
		void StartResubmitTimer()
		{
			// The lock object is created before the first schedule, so sendFailed always has one
			// to lock on.
			if (_lockResubmitOnTimer == null) _lockResubmitOnTimer = new object();
			TimeSpan interval = TimeSpan.FromMinutes(3);
			hbe = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
				"OzDeliverySuccessSystem/ResubmitTimer",
				() => sendFailed(),
				interval,
				true
				);
		}
		//........................................................................
		void StopResubmitTimer()
		{
			if (hbe == null) return;
			OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbe);
			hbe = null;
		}
		//........................................................................
		#endregion
		//------------------------------------------------------------------------------------

		//------------------------------------------------------------------------------------
		#region Resending messages
		//------------------------------------------------------------------------------------
		void sendFailed()
		{
			// The unlocked check lets a timer tick return quickly while a pass is running. The
			// check inside the lock is the one that decides.
			if (_inprogress) return;
			lock (_lockResubmitOnTimer)
			{
				if (_inprogress) return;
				_inprogress = true;
				try
				{
					sendFailedNow();
				}
				catch (Exception ex)
				{
					OzLogger.Log(LogSource, LogLevel.Error, "Unexpected error while trying to resubmit failed messages. " + ex.Message);
				}
				// Reset after the catch, so a failed pass does not block later ones.
				_inprogress = false;
			}
		}
		//........................................................................
		void sendFailedNow()
		{
			List<OzC> cs = OzConnectionManager.Instance
				.Select()
				.Where(c => isEligibleC(c))
				.Query();
			foreach (OzC c in cs)
			{
				sendFailedForUser(c);
			}
		}
		//........................................................................
		bool isEligibleC(OzC c)
		{
			// Only users and SMS applications qualify. Guests and connections whose ID starts with
			// Any_, such as Any_SMS_User, are skipped.
			if (!(c is OzUser) && !(c is IOzSMSApplication)) return false;
			if (c is OzUserGuest) return false;
			if (c.ID.StartsWith("Any_")) return false;
			return true;
		}
		//........................................................................
		void sendFailedForUser(OzC user)
		{
			try
			{
				if (user.Msg.Qm == null) return;
				List<OzMessageDeliveryTask> ongoing = user.Msg.Qm.Out_Submit_Rejected
					.Select()
					.Where(m => isMessageEligibleForResubmission(m))
					.Query();
				if (ongoing.Count == 0) return;
				foreach (var task in ongoing)
				{
					resubmitFailedMessage(user, task);
				}
			}
			catch (Exception ex)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Unexpected error while trying to resubmit failed messages for user " + user.ID + ". " + ex.Message);
			}
		}
		//........................................................................
		bool isMessageEligibleForResubmission(OzMessageDeliveryTask task)
		{
			// Any failing check leaves the task in the rejected folder, where a later pass looks
			// at it again.
			if (isTooOld(task)) return false;
			if (isToomanyTries(task)) return false;
			if (!isConnectionAvailableForSubmission(task)) return false;
			return true;
		}
        //........................................................................
        bool isTooOld(OzMessageDeliveryTask task)
        {
            if (Config.MaxRetryAge == 0) return false;
            if (task.CreateDate.AddMinutes(Config.MaxRetryAge) < OzDateTime.Now) return true;
            return false;
        }
        //........................................................................
        bool isToomanyTries(OzMessageDeliveryTask task)
        {
            // A missing or non-numeric tag counts as no tries yet. For example, with MaxRetryCount
            // 6, a tag of 6 stops resubmission and a tag of 5 allows one more.
            string tryStr = task.Message.Tags.GetTag("DeliverySuccessTries");
            if (string.IsNullOrEmpty(tryStr)) return false;
            int tryCount;
            if (!int.TryParse(tryStr, out tryCount)) return false;
            if (tryCount >= Config.MaxRetryCount) return true;
            return false;
        }
		//........................................................................
		bool isConnectionAvailableForSubmission(OzMessageDeliveryTask task)
		{
			string preferredConnection = task.RoutingResult.ThroughConnectionID;
			var selected = OzConnectionManager.Instance.Select().Where(conn => isConnectionAGoodCandidate(conn, preferredConnection)).Query();

			if (selected.Count == 0) return false;

			// Only the first matching connection decides. For example, a task routed through an ID
			// starting with Any_SMS_Connection qualifies only if the first selected SMS network
			// connection is Connected.
			if (selected[0].ConnectionState == OzConnectionState.Connected) return true;

			return false;
		}
		//........................................................................
		bool isConnectionAGoodCandidate(OzC C, string preferredConnection)
		{
			// A connection matches when it is the one the task was routed through. For a route
			// through an Any_SMS_Connection ID, any IOzSMSNetConnection also matches.
			if (C.ID == preferredConnection) return true;
			if (!(C is IOzSMSNetConnection)) return false;
			if (preferredConnection.StartsWith("Any_SMS_Connection")) return true;
			return false;
		}
        //........................................................................
        void resubmitFailedMessage(OzC user, OzMessageDeliveryTask task)
        {
            int tryCount;
            // The tag is raised before logging, so the log and delivery history show the new
            // count, for example 1 on the first resubmission.
            increaseTryCount(task, out tryCount);
            OzLogger.Log(user.LogSource, LogLevel.Notice, "Delivery success system is moving message from the Not sent folder to the Outbox for resubmission. Resubmit try: " + tryCount + ". Message: " + task.ToString());
            task.Message.AddToDeliveryHistory("Delivery success system is moving this message from the Not sent folder to the Outbox for resubmission. Resubmit try: " + tryCount);
            task.Message.ClearReports();
            // ClearReports runs before the task leaves the rejected folder. Removing the task
            // before Out takes it out of the set that the next pass scans.
            user.Msg.Qm.Out_Submit_Rejected.Remove(task);
            user.Msg.Out(task, false);
        }
        //........................................................................
        void increaseTryCount(OzMessageDeliveryTask task, out int tryCount)
        {
            string tryStr = task.Message.Tags.GetTag("DeliverySuccessTries");
            // A missing or unparsable tag restarts counting at 0, so the stored value becomes 1.
            if (string.IsNullOrEmpty(tryStr) || !int.TryParse(tryStr, out tryCount)) tryCount = 0;
            tryCount++;
            task.Message.Tags.AddTag("DeliverySuccessTries", tryCount.ToString());
        }
		//........................................................................
		#endregion
		//------------------------------------------------------------------------------------
	}
}
