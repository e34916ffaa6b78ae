/*
 * Rings every eligible queue member at once rather than one after another. It reports failure when
 * an outgoing call ends and no outgoing call is left.
 */
using System.Collections.Generic;
using Ozeki.LogSource;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    internal class CallQueueRingAll : BaseCallQueueRingingStrategy
    {
        public CallQueueRingAll(IPBXCall incomingCall, IExtensionBase ownerExtension, OzConf_C_PbxExtension_CallQueue config, OzLogSource logger) : base(incomingCall, ownerExtension,config, logger)
        {
        }

        public override void Start()
        {
            // A repeated Start is ignored, so members are not dialled twice in one cycle.
            if (IsStarted)
            {
                return;
            }
            IsStarted = true;
            // The busy-member filter is applied here because this Start does not call the base
            // Start that would otherwise apply it.
            NumbersToDial = new List<string>(Config.MemberIDs);
            NumbersToDial = Config.CallBusyMembers
                ? NumbersToDial
                : OzStrategyHelpers.GetAvailableMembers(NumbersToDial, CallManager.ActiveSessions);
            if (!TryCallAllMember())
            {
                CallOnCompleted(false);
            }
        }

        protected override void OnOutgoingCallEnded(ICall outgoingCall, CallState state)
        {
            if (OutgoingCalls.Count == 0)
            {
                CallOnCompleted(false);
            }
        }

        public override string GetStrategyName()
        {
            return "Ring all";
        }
    }
}
