/*
 * Builds an entity admin view: a horizontal flex list holding an optional section title and the
 * grid-with-form page returned by an item manager. Every constructor funnels into the one taking a
 * description, filter, manager and title flag. That constructor resolves fallbacks, then calls the
 * virtual Init, which asks CreateTitle and CreatePage for the child controls. CreatePage keeps the
 * result in Page and applies the filter as the grid's default.
 */
using System;

namespace Ozeki
{
  /// <summary>
  /// T must be a managed item with a parameterless constructor.
  /// </summary>
  public class Page_Manager<T> : OzGPC_List where T : OzManagedItem, new()
  {
    public OzGPC Page;
    readonly bool _includeTitle;
    OzEntityDescription _entityDescription;
    public Page_Manager() : this(null, null)
    {
    }

    /// <summary>
    /// If the manager is not an OzItemManager&lt;T&gt;, the cast yields null and the default
    /// manager for T is used instead.
    /// </summary>
    public Page_Manager(OzItemManager itemManager) : this(null, itemManager as OzItemManager<T>)
    {
    }

    public Page_Manager(OzItemManager<T> itemManager) : this(null, itemManager)
    {
    }

    public Page_Manager(OzEntityDescription EntityDescription) : this(EntityDescription, null, null, false)
    {
    }

    public Page_Manager(OzEntityDescription EntityDescription, OzItemManager<T> itemManager) : this(EntityDescription, null, itemManager, false)
    {
    }

    public Page_Manager(System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager = null, bool includeTitle = false) : this(null, where, itemManager, includeTitle)
    {
    }

    public Page_Manager(OzEntityDescription EntityDescription, System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager = null, bool includeTitle = false)
    {
      Orientation = OzListItemType.Horizontal_Flex;
      _entityDescription = EntityDescription;
      // With no description given, the one registered for T is used.
      if (_entityDescription == null)
      {
        _entityDescription = OzEntityDescription<T>.Get;
      }

      if (itemManager == null)
      {
        itemManager = OzDefaultItemManagerList.GetDefaultItemManager<T>();
        // With no manager available, the list stays empty: no flex sizing, no title flag and no
        // Init.
        if (itemManager == null)
        {
          return;
        }
      }

      CSS.Box.Flex = "1";
      CSSUpdate();
      _includeTitle = includeTitle;
      // Init is virtual, so an override in a subclass runs here, before that subclass's
      // constructor body.
      Init(where, itemManager);
    }

    protected virtual void Init(System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager)
    {
      if (_includeTitle)
      {
        Add(CreateTitle());
      }

      // The title, when present, goes before the page, and the page fills the list.
      Add(CreatePage(where, itemManager), "100%", "100%");
    }

    protected virtual OzGPC CreateTitle()
    {
      if (_entityDescription == null)
      {
        _entityDescription = OzEntityDescription<T>.Get;
      }

      // The description is rendered as HTML.
      OzGPC_SectionTitle title = new OzGPC_SectionTitle(_entityDescription.NiceTypeNamePlural)
      {
        Content = new OzGPC_Label(_entityDescription.Description, OzGPC_Label.ContentMode.UnsafeHtml)
      };
      return title;
    }

    protected virtual OzGPC CreatePage(System.Linq.Expressions.Expression<Func<T, bool>> where, OzItemManager<T> itemManager)
    {
      Page = itemManager.Admin(_entityDescription, OzAdminType.GridWithForm, where);
      // The grid is either the grid part of a grid-with-form page or the page itself; any other
      // page type gets no filter or title handling.
      var grid = Page as OzGPC_GWF<T> != null ? ((OzGPC_GWF<T>)Page).Grid : Page as OzGPC_Grid<T>;
      if (grid == null)
      {
        return Page;
      }

      if (where != null)
      {
        // The filter becomes the grid's default filter.
        grid.FilterManager.Filter.Default = where;
      }

      if (_includeTitle)
      {
        // Clears the grid's own title so that the section title is not repeated.
        grid.Display.Title = null;
      }

      return Page;
    }
  }
}
