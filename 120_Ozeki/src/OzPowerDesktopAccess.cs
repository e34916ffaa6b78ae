/*
 * Grants desktop access by requiring the group-member and GUI-access powers. When the owner is set
 * and it has the group-member power, the owner is added to the "System users" group.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Desktop access", ShortName = "Desktop")]
  [OzA_Icon("OzIcon_tech_support/090-laptop-1.svg")]
  [OzA_Description("Let users have their own desktop")]
  [DataContract(Name = "OzPowerDesktopAccess", Namespace = "Ozeki")]
  public class OzPowerDesktopAccess : OzPowerOfC
  {
    protected override void OwnerSet()
    {
      // The group is joined only if the group-member power is already present.
      if (!this.PowerHost.HasPower<OzPowerGroupMember>())
        return;
      this.PowerHost.GetPower<OzPowerGroupMember>().Add("System users");
    }

    public override Type[] GetDependencies() => new Type[2]
    {
      typeof (OzPowerGroupMember),
      typeof (OzPowerGUIAccess)
    };
  }
}
