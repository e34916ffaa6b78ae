/*
 * Turns the queue's configured ringing strategy into a new strategy object for one incoming call.
 * The group call handler calls it again for every ringing cycle, so each cycle gets a fresh
 * instance.
 */
using Ozeki.LogSource;
using Ozeki.VoIP;
using System;

namespace Ozeki.PBX
{
    class CallQueueStrategyFactory
    {
        public static OzAbstractRingingStrategy Get(IPBXCall incomingCall, IExtension ownerExtension, OzConf_C_PbxExtension_CallQueue config, OzLogSource logger)
        {
            switch (config.RingingStrategy)
            {
                case OzRingingStrategyType.RingAll:
                    return new CallQueueRingAll(incomingCall, ownerExtension, config, logger);
                case OzRingingStrategyType.Random:
                    return new CallQueueRandom(incomingCall, ownerExtension, config, logger);
                case OzRingingStrategyType.PrioritisedHunt:
                    return new CallQueuePrioritisedHunt(incomingCall, ownerExtension, config, logger);
                default:
                    // Any other strategy type throws, so Get never returns null.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
