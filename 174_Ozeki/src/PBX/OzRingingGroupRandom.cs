namespace Ozeki.PBX {
/// <summary>
/// Calls the Members one by one by random order.
/// Waits <see cref="OzConf_C_PbxExtension_RingGroup.RingTimeInSeconds"/> seconds for all member before diseasing the call
/// </summary>
public class OzRingingGroupRandom : OzRingingGroupStrategyBase {
    public OzRingingGroupRandom(VoIP.IPBXCall incomingCall, VoIP.IExtension ownerExtension, OzConf_C_PbxExtension_RingGroup config, OzLogSource logSource)
        : base(incomingCall, ownerExtension, config, logSource) {
    }

    public override void Start() {
        // A shuffled copy is taken, so the configured member list keeps its order.
        NumbersToDial = new List<string>(Config.MemberIDs.Randomize()).ToList();

        base.Start();
    }
    public override string GetStrategyName() => "Random one-by-one";
}
}
