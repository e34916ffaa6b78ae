/*
 * Breadcrumb trail for the file manager. The container walks from the current directory up the
 * parent chain and adds one clickable crumb per folder, ordered from the root down. Each crumb
 * asks the home page to navigate to its folder. Every crumb except the last shows a trailing
 * arrow. Except at the root, the container also offers a right-click "Copy full path" item that
 * escapes the path into a JavaScript string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
  public class OzGPC_DirectoryBreadCrumb : OzGPC_List
  {
    private OzFM _dir;
    private readonly bool _isEndPoint;
    private Page_FileManager_Home _fileManagerHome;


    public OzGPC_DirectoryBreadCrumb(Page_FileManager_Home fileManagerHome, OzFM dir, bool endPoint)
    {
      Orientation = OzListItemType.Horizontal;
      ItemDistance = "0";
      _fileManagerHome = fileManagerHome;
      _dir = dir;
      _isEndPoint = endPoint;
      Init();
      JS.Script.InitScript();
    }

    private void Init()
    {
      AddClass("DirectoryBreadCrumb");
      var name = new OzGPC_Label(_dir.Name);
      Add(name);
      // The end crumb, which is the current directory, gets no trailing arrow.
      if (_isEndPoint) return;
      var arrow = new OzGPC_Container();
      arrow.AddClass("DirectoryBreadCrumbArrow");
      Add(arrow);
    }

    public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
    {
      if (_fileManagerHome != null && _dir != null)
        _fileManagerHome.NavigateToDirectory(_dir, e.Request);
      // Kill is returned even when nothing was navigated because a reference was null.
      return OzEventPropagation.Kill;
    }
  }

  /// <summary>
  /// A file manager model view that shows clickable breadcrumbs, for traversing the file system interactively.
  /// </summary>
  public class OzGPC_DirectoryBreadCrumb_Container : OzGPC_ContextMenuList
  {
    private Page_FileManager_Home _fileManagerHome;
    private OzFM _directory;
    private List<OzFM> _breadCrumbs;


    public OzGPC_DirectoryBreadCrumb_Container(Page_FileManager_Home fileManagerHome, OzFM directory)
    {
      _fileManagerHome = fileManagerHome;
      _breadCrumbs = new List<OzFM>();
      _directory = directory;
      Init();
      InitContextMenu();
    }

    private void Init()
    {
      Orientation = OzListItemType.Horizontal;
      ItemDistance = "0";
      AddClass("BreadCrumbContainer");

      if (_directory == null) return;
       
      this.Add(createIcon());
      
      // Collects the current directory up to the root. For example, /a/b gives [b, a, root], which
      // Reverse turns into [root, a, b].
      for (var i = _directory;  i != null; i = i.ParentDir)
      {
        _breadCrumbs.Add(i);
      }
      _breadCrumbs.Reverse();

      foreach (var bc in _breadCrumbs)
      {
        // Reference comparison, so only the current directory's crumb is treated as the end point.
        bool last = bc == _directory;
        var breadCrumb = new OzGPC_DirectoryBreadCrumb(_fileManagerHome, bc, last);
        this.Add(breadCrumb);
      }
    }

    private void InitContextMenu()
    {
      // No menu is attached for a null directory or for the file manager root.
      if (_directory == null || _directory == OzAppFileManager.Instance.FileManagerRoot) return;
      var menu = new OzGPC_ContextMenu("Menu");
      var menuItem1 = createCopyItem();
      menu.AddMenuItem(menuItem1);
      AddRightMenu(this, menu);
    }

    private OzGPC createCopyItem()
    {
      var item = new OzGPC_Label("Copy full path");
      string path = _directory.AbsolutePath;
      // On Windows, IOzFMDir paths only have "//" collapsed, while other paths have each backslash
      // doubled. Elsewhere both changes apply. A doubled backslash is needed because the path goes
      // inside a JavaScript literal. For example, C:\a\b is written as C:\\a\\b, which the script
      // reads back as C:\a\b.
      if (CommonOS.Os == OsType.Win)
      {
        if (_directory is IOzFMDir)
        {
          path = path.Replace("//", "/");
        }
        else
        {
          path = path.Replace("\\", "\\\\");
        }
      }
      else
      {
        path = path.Replace("//", "/");
        path = path.Replace("\\", "\\\\");
      }
      // Single quotes are escaped because the path is placed inside a single-quoted JavaScript
      // string.
      path = path.Replace("'", "\\'");

      item.JS.Script.InitScript("CopyPathToClipboard('" + path + "');");
      return item;
    }

    private OzGPC createIcon()
    {
      var icon = _directory.GetIconPath();
      // With no icon path the result is null.
      if (string.IsNullOrEmpty(icon)) return null;

      OzGPC image = new OzGPC_Image(icon);
      image.CSS.Box.Height = "20px";
      image.CSS.Box.Margin = "auto 5px";
      image.CSSUpdate();
    
      return image;
    }

    private OzGPC createBreadCrumb(OzFM fm)
    {
      var _breadCrumb = new OzGPC_List
      {
        Orientation = OzListItemType.Horizontal,
        ItemDistance = "0",
      };

      OzGPC name = new OzGPC_Label(fm.Name);
      _breadCrumb.Add(name);

      if (fm == _directory)
        return _breadCrumb;

      var arrow = new OzGPC_Container();
      _breadCrumb.Add(arrow);
      return _breadCrumb;
    }
  }
}
