/*
 * Rings queue members one at a time, in a shuffled order, trying the next member whenever an
 * outgoing call ends. A cancelled incoming call is hung up and reported as a failure, as is
 * running out of members.
 */
using Ozeki.LogSource;
using Ozeki.VoIP;
using System.Collections.Generic;

namespace Ozeki.PBX
{
    class CallQueueRandom : BaseCallQueueRingingStrategy
    {
        public CallQueueRandom(IPBXCall incomingCall, IExtension ownerExtension, OzConf_C_PbxExtension_CallQueue config, OzLogSource logger) : base(incomingCall, ownerExtension, config, logger)
        {
        }

        public override void Start()
        {
            NumbersToDial = new List<string>(Config.MemberIDs);
            // The shuffle runs on every start, and the group call handler makes a new strategy for
            // each cycle, so every retry tries members in a new order.
            NumbersToDial = new List<string>(OzStrategyHelpers.Randomize(NumbersToDial));
            base.Start();
        }

        protected override void OnOutgoingCallEnded(ICall outgoingCall, CallState state)
        {
            if (IncomingCall.CallState == CallState.Cancelled)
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
            return "Random one-by-one";
        }
    }
}
