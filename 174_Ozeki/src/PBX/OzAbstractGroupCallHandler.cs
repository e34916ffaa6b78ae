/*
 * Base class for handlers that manage one incoming call to a group. A subclass assigns
 * RingingStrategy, GetFirstRingGroupCall passes lookups on to that strategy, and CallOnCompleted
 * raises OnCompleted at most once per instance.
 */
using Ozeki;
using System;
using System.Threading;
using Ozeki.Media;
using Ozeki.VoIP;
using Conf = Ozeki.PBX.OzConf_C_PbxExtension_RingGroup;

namespace Ozeki.PBX
{
	public abstract class OzAbstractGroupCallHandler
	{
		private int _isCompleted;
		protected OzAbstractRingingStrategy RingingStrategy { get; set; }
		protected IExtension OwnerExtension;
		protected OzLogSource LogSource;
		protected IPBXCall IncomingCall;

		protected OzAbstractGroupCallHandler(IPBXCall incomingCall, IExtension ownerExtension, OzLogSource logger)
		{
			OwnerExtension = ownerExtension;
			LogSource = logger;
			IncomingCall = incomingCall;
		}

		public ICall GetFirstRingGroupCall(ICall outgoingCall)
		{
			return RingingStrategy.GetFirstGroupCall(outgoingCall);
		}
		public event EventHandler<VoIPEventArgs<OzGroupQueueResult>> OnCompleted;

		protected virtual void CallOnCompleted(VoIPEventArgs<OzGroupQueueResult> e)
		{
			// Interlocked.Exchange sets the flag atomically, so when several threads report
			// completion only the first one raises the event.
			if (Interlocked.Exchange(ref _isCompleted, 1) != 0)
				return;

			OzEventArgsExtension.Raise(OnCompleted, this, e);
		}
	}
}
