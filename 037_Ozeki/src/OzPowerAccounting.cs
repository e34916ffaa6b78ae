/*
 * Accounting power for user groups; as written, GetTabs hands back a fresh empty tab list on each
 * call and the other two methods do nothing.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
  [DataContract(Name = "OzPowerAccounting", Namespace = "Ozeki")]
  [OzA_Icon("TwoUsers_top_menu.svg")]
  [OzA_NiceTypeName("Accounting")]
  [OzA_FormHeader(DescriptionTitle = "Groups", DescriptionLabel = "Accounting power allows you to charge each message that goes through this connection.")]
  public class OzPowerAccounting : OzPower
  {
    /// <summary>
    /// AddIfNotExists has an empty body, so passing any group, null included, has no effect.
    /// </summary>
    public void AddIfNotExists(OzUserGroup grp)
    {
    }
    public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
    {
      List<OzProvidedTabPage> tabs = new List<OzProvidedTabPage>();

      return tabs;
    }

    public void createTab(OzHttpRequestParams r, List<OzProvidedTabPage> tabs)
    {
    }
  }
}
