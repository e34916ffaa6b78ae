/*
 * A full-width page holding the store client manager's admin control at full width and automatic
 * height.
 */
namespace Ozeki {
  // ------------------------------------------------------------------------------
  //   Page_Stores
  // ------------------------------------------------------------------------------
  public class Page_Stores : OzGPC_List {
    public Page_Stores() {
      CSS.Box.Width = "100%";
      CSSUpdate();
      Add(OzStoreClientManager.Instance.Admin(), "100%", "auto");
    }
  }
}
