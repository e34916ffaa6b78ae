/*
 * Horizontal toolbar for the file manager page with back, forward and up arrows, a drop-down of
 * recently visited folders and breadcrumbs for the current directory. The constructor builds
 * everything from the history that Page_FileManager_Home reports and from the directory's parent
 * chain. A control with nowhere to go gets the DirectoryNavigationArrowDisabled class and no click
 * handler. Enabled clicks call back into the home page, which performs the navigation. Dispose
 * unhooks every handler before disposing the children, under the SYNC lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
  public class OzGPC_DirectoryNavigator : OzGPC_List
  {
    private Page_FileManager_Home _home;
    private OzFM _directory;
    private OzGPC _arrowBack;
    private OzGPC _arrowForward;
    private OzGPC _arrowUp;
    /// <summary>
    /// Built only when there are at least two recent folders, otherwise it stays null.
    /// </summary>
    private OzGPC_List _recentLocationList;
    private List<OzGPC> recentItems;
    /// <summary>
    /// The recent-list item marked with CurrentFolder. RecentItem_OnClick moves this marker.
    /// </summary>
    OzGPC currentItem;

    /// <summary>
    /// Adds the navigator's stylesheet and script on top of the base list's head elements.
    /// </summary>
    protected override List<OzHtmlHead> HeadElements()
    {
      var els = base.HeadElements();
      els.Add(new OzHtmlHead_CSS("DirectoryNavigator.css"));
      els.Add(new OzHtmlHead_Script("DirectoryNavigator.js"));
      return els;
    }
    public OzGPC_DirectoryNavigator(Page_FileManager_Home home, OzFM directory)
    {
      Orientation = OzListItemType.Horizontal;
      ItemDistance = "5px";
      _home = home;
      _directory = directory;
      // Arrows are added before the breadcrumbs, so they render to the left in the horizontal
      // list.
      InitNavigationArrows();
      InitBreadCrumbs();
    }

    private void InitBreadCrumbs()
    {
      var breadCrumbContainer = new OzGPC_DirectoryBreadCrumb_Container(_home, _directory);
      Add(breadCrumbContainer);
    }

    private void InitNavigationArrows()
    {
      InitBackArrow();
      InitForwardArrow();
      InitUpArrow();
      var recentLocations = CreateRecentLocations();
      var arrowContainer = new OzGPC_List
      {
        Orientation = OzListItemType.Horizontal,
        ItemDistance = "3px",
      };
      // Display order is back, forward, the recent-locations toggle, then up.
      arrowContainer.AddItems(_arrowBack, _arrowForward, recentLocations, _arrowUp);
      Add(arrowContainer);
    }

    private void InitBackArrow()
    {
      _arrowBack = createNavigationArrow();
      // Enabled only when the home page has a previous folder. The tooltip is set only if that
      // folder object is non-null.
      if (_home.HasPreviousFolder())
      {
        _arrowBack.JS.Script.InitScript();
        _arrowBack.JS.OnClick += Back_OnClick;
        var prevFolder = _home.GetPreviousFolder();
        if (prevFolder != null)
        {
          _arrowBack.Title = "Back to " + prevFolder.Name;
        }
      }
      else
      {
        _arrowBack.AddClass("DirectoryNavigationArrowDisabled");
      }
    }

    private void InitForwardArrow()
    {
      _arrowForward = createNavigationArrow();
      // All three arrows share one graphic. Forward is it rotated 180 degrees and up is it rotated
      // 90 degrees.
      _arrowForward.CSS.Transform.Transform = "rotate(180deg)";
      _arrowForward.CSSUpdate();
      if (_home.HasNextFolder())
      {
        _arrowForward.JS.Script.InitScript();
        _arrowForward.JS.OnClick += Forward_OnClick;
        var nextDir = _home.GetNextFolder();
        if (nextDir != null)
        {
          _arrowForward.Title = "Forward to " + nextDir.Name;
        }
      }
      else
      {
        _arrowForward.AddClass("DirectoryNavigationArrowDisabled");
      }
    }

    private void InitUpArrow()
    {
      _arrowUp = createNavigationArrow();
      _arrowUp.CSS.Transform.Transform = "rotate(90deg)";
      _arrowUp.CSSUpdate();
      // At a directory without a parent, such as the root, the up arrow is disabled.
      if (_directory.ParentDir != null)
      {
        _arrowUp.JS.Script.InitScript();
        _arrowUp.JS.OnClick += Up_OnClick;
        var upDir = _directory.ParentDir;
        _arrowUp.Title = "Up to " + upDir.Name;
      }
      else
      {
        _arrowUp.AddClass("DirectoryNavigationArrowDisabled");
      }
    }

    #region Event Handling

    private void Back_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      if (_home == null)
        return;
      _home.BackToPreviousFolder(e.Request);
    }

    private void Forward_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      if (_home == null)
        return;
      _home.ForwardToNextFolder(e.Request);
    }

    private void Up_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      if (_home == null || _directory == null)
        return;
      // The parent is read at click time and passed as the navigation target.
      _home.UpToParentFolder(_directory.ParentDir, e.Request);
    }

    #endregion Event Handling

    private OzGPC createNavigationArrow()
    {
      OzGPC _container = new OzGPC_Container();
      _container.AddClass("DirectoryNavigationArrow");
      return _container;
    }

    private OzGPC CreateRecentLocations()
    {
      // Returns null when either dependency is missing, so no toggle is built.
      if (_home == null || _directory == null)
        return null;

      recentItems = new List<OzGPC>();
      var container = new OzGPC_List();
      container.CSS.Box.Margin = "auto 5px";
      container.CSSUpdate();

      var recentLocationsToggle = new OzGPC_Container();
      recentLocationsToggle.AddClass("RecentLocationsToggle");
      container.Add(recentLocationsToggle);

      var recentLocationsToolTip = GetRecentLocations();
      // With fewer than two recent folders the toggle is shown disabled and no list is built.
      if (recentLocationsToolTip.Count < 2)
      {
        recentLocationsToggle.AddClass("DirectoryNavigationArrowDisabled");
      }
      else
      {
        _recentLocationList = new OzGPC_List
        {
          ItemDistance = "0"
        };
        _recentLocationList.AddClass("RecentLocationsList");
        // Starts hidden. The toggle's client script flips its visibility with jQuery's toggle().
        _recentLocationList.CSS.Box.Display = BoxDisplay.None;
        _recentLocationList.CSSUpdate();
        for (int index = 0; index < recentLocationsToolTip.Count; index++)
        {
          var recentFolder = recentLocationsToolTip[index];
          // The displayed list is the history reversed, so history index i appears at position
          // Count - i - 1. For example, with 4 folders and a current index of 1, the current item
          // is at display position 2.
          int currentIndex = recentLocationsToolTip.Count - _home.GetCurrentIndex() - 1;
          var item = CreateLocationItem(recentFolder);
          // Stores the original history index. Display position 0 of 4 gets "data-index=3", so the
          // click handler can map a position back to history.
          item.CustomData = "data-index=" + (recentLocationsToolTip.Count - index - 1);
          // An item is highlighted only if its position and its path both match the current
          // directory.
          if (index == currentIndex && recentFolder.AbsolutePath == _directory.AbsolutePath)
          {
            currentItem = item;
            item.AddClass("CurrentFolder");
          }
          item.JS.Script.InitScript();
          item.JS.OnClick += RecentItem_OnClick;
          recentItems.Add(item);
          _recentLocationList.Add(item);
        }
        recentLocationsToggle.Title = "Recent locations";
        recentLocationsToggle.JS.Script.InitScript("$('#" + _recentLocationList.ID + "').toggle();");
        OnLoad += "InitRecentLocationsOut('" + recentLocationsToggle.ID + "', '" + _recentLocationList.ID + "');";
        container.Add(_recentLocationList);
      }

      return container;
    }

    private void RecentItem_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      var item = sender as OzGPC;
      // A click on the already-current item does nothing.
      if (item == null || item == currentItem) return;
      if (currentItem != null)
      {
        currentItem.RemoveClass("CurrentFolder");
      }
      item.AddClass("CurrentFolder");
      currentItem = item;
      // The highlight moves before navigation. If the index cannot be parsed, the highlight stays
      // moved but no navigation happens.
      _recentLocationList.Refresh();

      if (_home == null || string.IsNullOrEmpty(item.CustomData)) return;
      // Strips the prefix and parses the rest. For example, "data-index=3" gives 3, which is
      // passed to NavigateToIndex.
      if (!int.TryParse(item.CustomData.Replace("data-index=", ""), out var index)) return;
      _home.NavigateToIndex(index, e.Request);
    }

    private OzGPC CreateLocationItem(OzFM folder)
    {
      var label = new OzGPC_Label(folder.Name);
      return label;
    }

    private List<OzFM> GetRecentLocations()
    {
      if (_home == null)
        return new List<OzFM>();
      var folders = _home.GetLastVisitedDirectories();
      // Reverses the list the home page returned, in place, so the display order is the opposite
      // of the history order.
      folders.Reverse();
      return folders;
    }

    #region Dispose

    /// <summary>
    /// Each arrow's handler is removed before the arrow is disposed, and its field is nulled so a
    /// repeated call skips it.
    /// </summary>
    private void DisposeArrows()
    {
      if (_arrowBack != null)
      {
        if (_arrowBack.JS != null)
        {
          _arrowBack.JS.OnClick -= Back_OnClick;
        }
        _arrowBack.Dispose();
        _arrowBack = null;
      }

      if (_arrowForward != null)
      {
        if (_arrowForward.JS != null)
        {
          _arrowForward.JS.OnClick -= Forward_OnClick;
        }
        _arrowForward.Dispose();
        _arrowForward = null;
      }

      if (_arrowUp != null)
      {
        if (_arrowUp.JS != null)
        {
          _arrowUp.JS.OnClick -= Up_OnClick;
        }
        _arrowUp.Dispose();
        _arrowUp = null;
      }
    }

    /// <summary>
    /// Handlers are detached from every recorded item even when no list was built. The item list is
    /// cleared and dropped only when the list existed.
    /// </summary>
    private void DisposeRecentLocations()
    {
      if (recentItems != null)
      {
        foreach (var item in recentItems)
        {
          if (item != null && item.JS != null)
          {
            item.JS.OnClick -= RecentItem_OnClick;
          }
        }
      }
      if (_recentLocationList == null)
        return;
      _recentLocationList.Dispose();
      _recentLocationList = null;
      recentItems.Clear();
      recentItems = null;
    }

    public override void Dispose()
    {
      if (IsDisposed)
        return;

      // IsDisposed is checked again inside the lock, so a concurrent call that waited on SYNC
      // returns instead of disposing twice. The base Dispose runs last, after handlers are
      // unhooked.
      lock (SYNC)
      {
        if (IsDisposed)
          return;
        DisposeArrows();
        DisposeRecentLocations();
        base.Dispose();
      }
    }
    #endregion Dispose
  }
}
