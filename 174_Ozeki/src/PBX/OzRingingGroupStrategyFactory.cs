/*
 * A lazily created singleton that picks the strategy class for a ring group's configuration.
 * Conference groups always get the ring-all strategy. Other groups get ring-all, random or
 * prioritised hunt depending on RingingStrategy, and any other value gives null.
 */
namespace Ozeki.PBX {
public class OzRingingGroupStrategyFactory {
    private static readonly object _sync = new object();
    static OzRingingGroupStrategyFactory? _instance;

    public OzAbstractRingingStrategy? Get(VoIP.IPBXCall incomingCall, VoIP.IExtension ownerExtension,
        OzConf_C_PbxExtension_RingGroup config, OzLogSource logSource) {
        if (config.RingGroupType == OzRingGroupType.Conference) return new OzRingingGroupRingAll(incomingCall, ownerExtension, config, logSource);

        switch (config.RingingStrategy) {
            case OzRingingStrategyType.RingAll:
                return new OzRingingGroupRingAll(incomingCall, ownerExtension, config, logSource);
            case OzRingingStrategyType.Random:
                return new OzRingingGroupRandom(incomingCall, ownerExtension, config, logSource);
            case OzRingingStrategyType.PrioritisedHunt:
                return new OzRingingGroupPrioritisedHunt(incomingCall, ownerExtension, config, logSource);
            default:
                return null;
        }
    }
    public static OzRingingGroupStrategyFactory Instance {
        get {
            // Double-checked locking: the inner check stops two threads that both saw null from
            // creating two instances.
            if (_instance == null) {
                lock (_sync) {
                    if (_instance == null) {
                        _instance = new OzRingingGroupStrategyFactory();
                    }
                }
            }
            return _instance;
        }
    }
    private OzRingingGroupStrategyFactory() { }
}
}
