using System.Runtime.Serialization;

namespace Ozeki
{
  /// <summary>
  /// Marks an item whose powers can be chosen by the user; the chosen powers live in the
  /// owner's PowerHost.
  /// </summary>
  [OzA_NiceTypeName("Power selector", ShortName = "Powers")]
  [OzA_Icon("OzIcon_manufacturing/024-hydraulic car.svg")]
  [OzA_Description("Select the powers of this item")]
  [DataContract(Name = "OzPowerPowerSelector", Namespace = "Ozeki")]
  public class OzPowerPowerSelector : OzPowerOfC
  {
    /// <summary>
    /// Adds the chosen power to the owner: installs it (with its dependencies), starts it and
    /// saves it with the owner. Returns null when the power does not accept the owner.
    /// </summary>
    public OzPower CreatePower(System.Type powerType)
    {
      return PowerHost.InstallPower(powerType);
    }

    /// <summary>
    /// The Powers tab: the registered power types (OzTypeSelector_Power); the one chosen is added
    /// to the owner, and its own tabs (e.g. Credits) show when the owner's page is opened again.
    /// </summary>
    public override System.Collections.Generic.List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
    {
      var selector = new OzTypeSelector_Power();
      selector.InitGPC();
      selector.OnTypeSelected += (sender, e) => CreatePower(e.T);
      return new System.Collections.Generic.List<OzProvidedTabPage> { new OzProvidedTabPage("Powers", selector) };
    }

    /// <summary>
    /// The powers the user has chosen for the owner (its PowerHost).
    /// </summary>
    public OzPowerHost Powers
    {
      get { return PowerHost; }
    }
  }
}
