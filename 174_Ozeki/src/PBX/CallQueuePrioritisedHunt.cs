/*
 * Rings queue members one at a time, in their configured order. Each time an outgoing call ends it
 * moves to the next member, and it reports failure when the caller cancels or no member is left.
 */
using Ozeki.LogSource;
using Ozeki.VoIP;
using System.Collections.Generic;

namespace Ozeki.PBX
{
    class CallQueuePrioritisedHunt : BaseCallQueueRingingStrategy
    {
        public CallQueuePrioritisedHunt(IPBXCall incomingCall, IExtension ownerExtension, OzConf_C_PbxExtension_CallQueue config, OzLogSource logger) : base(incomingCall, ownerExtension, config, logger)
        {
        }

        public override void Start()
        {
            // A fresh copy keeps the configured order and leaves the configuration's own list
            // untouched when busy members are filtered out.
            NumbersToDial = new List<string>(Config.MemberIDs);
            base.Start();
        }

        protected override void OnOutgoingCallEnded(ICall outgoingCall, CallState state)
        {
            if (IncomingCall.CallState==CallState.Cancelled)
            {
                HangUpIncomingCall();
                CallOnCompleted(false);
                return;
            }
            if (!TryCallNextMember())
            {
                CallOnCompleted(false);
            }
        }

        public override string GetStrategyName()
        {
            return "Prioristed hunt";
        }
    }
}
