/*
 * Shows the same admin page inside a blue box: a bold singular entity name in the left caption,
 * and the page in the main area with the entity's description text above it. Init is replaced, so
 * the title is always built and the base sizing is not applied. Title and description text come
 * from a description built from T on each call, not from the one held by the base class.
 */
using System;

namespace Ozeki
{
  public class Page_Manager_BlueBox<T> : Page_Manager<T> where T : OzManagedItem, new()
  {
    public Page_Manager_BlueBox() : this(null, null)
    {
    }

    public Page_Manager_BlueBox(OzItemManager<T> itemManager) : this(null, itemManager)
    {
    }

    /// <summary>
    /// includeTitle is left false, so the base CreatePage keeps the grid's own title.
    /// </summary>
    public Page_Manager_BlueBox(System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager = null) : base(where, itemManager)
    {
    }

    protected override void Init(System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager)
    {
      var bluebox = new OzGPC_BlueBox();
      bluebox.CaptionLeft.Content = CreateTitle();
      // The base CreatePage still runs inside this override and sets Page.
      bluebox.Main.Content = CreatePage(where, itemManager);
      Add(bluebox);
    }

    protected override OzGPC CreatePage(System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager)
    {
      OzGPC_List ret = new OzGPC_List
      {
        ItemDistance = "10px"
      };
      var description = GetEntityDescription().Description;
      // The description label is added only when the text is non-empty; it is rendered as HTML and
      // followed by the page, with 10px between items.
      if (!string.IsNullOrEmpty(description))
      {
        var lbDescription = new OzGPC_Label(description, OzGPC_Label.ContentMode.UnsafeHtml);
        lbDescription.CSS.Box.MarginLeft = "3px";
        lbDescription.CSS.Box.MarginRight = "3px";
        lbDescription.CSSUpdate();
        ret.Add(lbDescription);
      }
      var page = base.CreatePage(where, itemManager);
      ret.Add(page);
      return ret;
    }

    protected override OzGPC CreateTitle()
    {
      var entityDescription = GetEntityDescription();
      OzGPC_List title = new OzGPC_List
      {
        Orientation = OzListItemType.Vertical
      };
      OzGPC_Label lbNiceName = new OzGPC_Label(entityDescription.NiceTypeName);
      lbNiceName.CSS.Text.FontSize = "17px";
      lbNiceName.CSS.Text.FontWeight = OzFontWeight.Bold;
      lbNiceName.CSS.Box.MarginTop = "8px";
      lbNiceName.CSSUpdate();
      title.Add(lbNiceName);
      return title;
    }

    private OzEntityDescription GetEntityDescription()
    {
      // Builds a new description from T on each call.
      return OzEntityDescription.Create(typeof(T));
    }
  }
}
