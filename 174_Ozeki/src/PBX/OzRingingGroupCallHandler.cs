/*
 * Handles one incoming call to a ring group. It waits for that call's first state change, and if
 * the call is ringing it gets a ringing strategy from the factory and starts it. When the strategy
 * reports back, the result is mapped to success, caller hung up or nobody answered, then passed to
 * the base completion event.
 */
using Ozeki;
using Ozeki.Media;
using Ozeki.VoIP;
using Conf = Ozeki.PBX.OzConf_C_PbxExtension_RingGroup;

namespace Ozeki.PBX
{
	public class OzRingingGroupCallHandler : OzAbstractGroupCallHandler
	{
		private OzConf_C_PbxExtension_RingGroup _config;

		public OzRingingGroupCallHandler(IPBXCall pbxCall, IExtension ownerExtension, OzLogSource logSource, Conf config) : base(pbxCall, ownerExtension, logSource)
		{
			if (IncomingCall != null)
			{
				IncomingCall.CallStateChanged += IncomingCall_CallStateChanged;
			}
			_config = config;
		}

		public bool HangUpRootCall(ICall call)
		{
			var ringingGroupStrategy = RingingStrategy as OzRingingGroupStrategyBase;
			if (ringingGroupStrategy == null)
				return false;

			return ringingGroupStrategy.HangUpRootCall(call);
		}

		private void RingingStrategy_OnCompleted(object sender, VoIPEventArgs<bool> e)
		{
			RingingStrategy.OnCompleted -= RingingStrategy_OnCompleted;
			// e.Item true means a member answered; otherwise the incoming call's state shows
			// whether the caller gave up or nobody picked up.
			if (e.Item)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, string.Format("Group call cycle has stopped in extension: {0}, a member answered to call.", OwnerExtension.ExtensionID));
				CallOnCompleted(new VoIPEventArgs<OzGroupQueueResult>(OzGroupQueueResult.Success));
				return;
			}
			if (CallStateEx.IsCallEnded(IncomingCall.CallState))
			{
				OzLogger.Log(LogSource, LogLevel.Debug, string.Format("Group call cycle has stopped in extension: {0}, the caller ({1}) hung up the line.", OwnerExtension.ExtensionID, IncomingCall.DialInfo.Dialed));
				CallOnCompleted(new VoIPEventArgs<OzGroupQueueResult>(OzGroupQueueResult.CallerHungUp));
				return;
			}
			OzLogger.Log(LogSource, LogLevel.Debug, string.Format("Group call cycle has stopped in extension: {0}, nobody answered the call.", OwnerExtension.ExtensionID));
			CallOnCompleted(new VoIPEventArgs<OzGroupQueueResult>(OzGroupQueueResult.RingGroupNobodyAnswered));
		}

		private void IncomingCall_CallStateChanged(object sender, CallStateChangedArgs e)
		{
			// Unsubscribes on the first change of any kind, so a call whose first change is not
			// ringing never starts a strategy.
			IncomingCall.CallStateChanged -= IncomingCall_CallStateChanged;

			if (!CallStateEx.IsRinging(e.State))
				return;

			RingingStrategy = OzRingingGroupStrategyFactory.Instance.Get(IncomingCall, OwnerExtension, _config, LogSource);

			// If the factory returns no strategy, nothing rings and this handler never raises
			// OnCompleted.
			if (RingingStrategy == null)
				return;

			OzLogger.Log(LogSource, LogLevel.Info,
				"Start to call group " + IncomingCall.Owner.ExtensionID + " with ringing strategy: " +
				RingingStrategy.GetStrategyName());

			RingingStrategy.OnCompleted += RingingStrategy_OnCompleted;
			RingingStrategy.Start();
		}
	}
}
