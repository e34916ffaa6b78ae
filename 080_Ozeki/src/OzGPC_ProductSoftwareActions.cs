/*
 * A container that chooses which action buttons to show for one product from its install state and
 * swaps them when that state changes. An installed product gets Open and Uninstall buttons side by
 * side plus a listener for its uninstall. A product with a newer version installed gets nothing.
 * Any other product gets an Install or Update button plus a listener for its install. Each
 * listener removes itself, disposes the current content and builds the opposite view, so at most
 * one listener is active at a time. The virtual CreateButton methods let subclasses restyle or
 * replace buttons.
 */
namespace Ozeki
{
	public class OzGPC_ProductSoftwareActions : OzGPC_Container
	{
    private OzProductSoftware _software;

    public OzGPC_ProductSoftwareActions(OzProductSoftware software)
    {
      _software = software;
      if (OzInstalledManager.Instance.IsInstalled(software))
      {
        display_Open_Repair_Uninstall();
      }
      else if (OzInstalledManager.Instance.IsNewerVersionInstalled(_software.NamePlusVersion))
      {
        // A newer version is installed: nothing to display.
      }
      else
      {
        display_InstallOrUpdate();
      }
    }

      #region Event handlers

    private void InstallManager_OnProductInstalled(object sender, OzEventArgs<OzProductSoftware> e)
    {
      // Matches on NamePlusVersion only, so the same name and version from any store triggers the
      // swap.
      if (e.Item.NamePlusVersion != _software.NamePlusVersion)
      {
        return;
      }
      OzInstallManager.Instance.OnProductInstalled -= InstallManager_OnProductInstalled;
      DisposeContent();
      display_Open_Repair_Uninstall();
    }

    private void UninstalledManager_OnProductUninstalled(object sender, OzEventArgs<OzProductSoftware> e)
    {
      if (e.Item.NamePlusVersion != _software.NamePlusVersion)
      {
        return;
      }
      OzUninstallManager.Instance.OnProductUninstalled -= UninstalledManager_OnProductUninstalled;
      DisposeContent();
      display_InstallOrUpdate();
    }
      #endregion

    #region Create buttons
    
    protected virtual OzGPC_Button CreateButton_DownloadOnly()
    {
      return new OzGPC_Button_DownloadOnly(_software);
    }

    protected virtual OzGPC_ButtonWithProgress CreateButton_Install()
    {
      return new OzGPC_Button_InstallAdvanced(_software);
    }

    protected virtual OzGPC_ButtonWithProgress CreateButton_Update()
    {
      return new OzGPC_Button_InstallAdvanced(_software, "Update", "OzBlueControlButton OzControlButton");
    }

    protected virtual OzGPC_Button CreateButton_Open()
    {
      return new OzGPC_Button_Open(_software);
    }
    
    protected virtual OzGPC_ButtonWithProgress CreateButton_Repair(OzProductSoftware productInstalled)
    {
      return new OzGPC_Button_RepairAdvanced(productInstalled);
    }

    protected virtual OzGPC_Button CreateButton_Uninstall(OzProductSoftware productInstalled)
    {
      return new OzGPC_Button_Uninstall(productInstalled, "OzRedControlButton OzControlButton");
    }
      #endregion
    private void display_Open_Repair_Uninstall()
    {
      // The state is checked again because this method is also reached from the install event. If
      // the product is not seen as installed, the method falls back to the install view instead of
      // showing Open.
      if (!OzInstalledManager.Instance.IsInstalled(_software))
      {
        display_InstallOrUpdate();
        return;
      }
      OzGPC_Button open = CreateButton_Open();
      OzGPC_Button uninstall = CreateButton_Uninstall(_software);
      OzGPC_List list = new OzGPC_List();
      list.Orientation = OzListItemType.Horizontal;
      list.ItemDistance = "10px";
      list.Add(open);
      list.Add(uninstall);
      this.Content = list;
      Refresh();
      Ozeki.OzUninstallManager.Instance.OnProductUninstalled += UninstalledManager_OnProductUninstalled;
    }

    private void display_InstallOrUpdate()
    {
      // Update is offered when an earlier version of the product is installed, and Install
      // otherwise; in this class both are install-progress buttons that differ only in label.
      if(OzInstalledManager.Instance.IsPreviousVersionInstalled(_software.NamePlusVersion))
        this.Content = CreateButton_Update();
      else
        this.Content = CreateButton_Install();

      this.Refresh();
        Ozeki.OzInstallManager.Instance.OnProductInstalled += InstallManager_OnProductInstalled;
    }

    public override void Dispose()
    {
      if (IsDisposed)
        return;
      lock (SYNC)
      {
        if (IsDisposed)
          return;
      OzInstallManager.Instance.OnProductInstalled -= InstallManager_OnProductInstalled;
      OzUninstallManager.Instance.OnProductUninstalled -= UninstalledManager_OnProductUninstalled;
      base.Dispose();
      }
    }
  }
}
