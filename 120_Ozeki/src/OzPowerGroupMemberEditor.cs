using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  /// <summary>
  /// Security power that lets the group memberships of its owner be edited; the memberships
  /// themselves are kept by OzPowerGroupMember, which it depends on.
  /// </summary>
  [OzA_NiceTypeName("Group member editor", ShortName = "Group editor")]
  [OzA_Icon("TwoUsers_top_menu.svg")]
  [OzA_Description("Edit the group memberships of this user")]
  [DataContract(Name = "OzPowerGroupMemberEditor", Namespace = "Ozeki")]
  public class OzPowerGroupMemberEditor : OzPowerOfC
  {
    public override Type[] GetDependencies() => new Type[1]
    {
      typeof (OzPowerGroupMember)
    };
  }
}
