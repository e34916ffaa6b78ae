namespace Ozeki.PBX {
/// <summary>
/// Calls the Members one by one 
/// Rings <see cref="OzConf_C_PbxExtension_RingGroup.RingTimeInSeconds"/> seconds for all member before diseasing the call
/// </summary>
public class OzRingingGroupPrioritisedHunt : OzRingingGroupStrategyBase {
    public OzRingingGroupPrioritisedHunt(VoIP.IPBXCall incomingCall, VoIP.IExtension ownerExtension, OzConf_C_PbxExtension_RingGroup config, OzLogSource logSource)
        : base(incomingCall, ownerExtension, config, logSource) {
    }

    /// <summary>
    /// Members are dialled in their configured order.
    /// </summary>
    public override void Start() {
        NumbersToDial = new List<string>(Config.MemberIDs);

        base.Start();
    }

    public override string GetStrategyName() => "Prioritised hunt";
}
}
