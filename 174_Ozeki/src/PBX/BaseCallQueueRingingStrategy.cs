/*
 * Narrows the members a ringing strategy will dial before it starts. Unless the queue is set to
 * call busy members, members that already have an active session are dropped, and then the shared
 * start logic runs.
 */
using Ozeki.LogSource;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    abstract class BaseCallQueueRingingStrategy:OzAbstractRingingStrategy
    {
        protected OzConf_C_PbxExtension_CallQueue Config { get; set; }

        protected BaseCallQueueRingingStrategy(IPBXCall incomingCall, IExtensionBase ownerExtension, OzConf_C_PbxExtension_CallQueue callQueueConfig, OzLogSource logger) : base(incomingCall, ownerExtension, logger, false)
        {
            Config = callQueueConfig;
        }

        public override void Start()
        {
            NumbersToDial = Config.CallBusyMembers
                ? NumbersToDial
                : OzStrategyHelpers.GetAvailableMembers(NumbersToDial, CallManager.ActiveSessions);
            base.Start();
        }
    }
}
