/*
 * A Repair button that disables itself on click and re-enables once the install manager reports
 * this exact product (same store URL and NamePlusVersion) as installed or failed. The handlers are
 * attached from a background job after the click and removed on the matching result or on Dispose.
 */
namespace Ozeki
{
  public class OzGPC_Button_Repair : OzGPC_Button
  {
    private readonly OzProductSoftware _productInstalled;

    public OzGPC_Button_Repair(OzProductSoftware productInstalled)
      : this(productInstalled, null)
    {
    }

    public OzGPC_Button_Repair(OzProductSoftware productInstalled, string htmlClass)
      : base("Repair")
    {
      _productInstalled = productInstalled;
      AddClass(htmlClass);
    }

    public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
    {
      buttonEnabled(false);

      // Subscription runs as an async background job, so the click returns before the handlers are
      // attached.
      Ozeki.OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_Button_Repair/CallOnClick", () =>
      {
        Ozeki.OzInstallManager.Instance.OnPartInstalled += InstallManager_OnSoftwareInstalled;
        OzInstallManager.Instance.OnPartInstallationFailed += InstallManager_OnSoftwareInstallationFailed;
      });
      return OzEventPropagation.Continue;
    }

    private void InstallManager_OnSoftwareInstalled(object sender, OzEventArgs<OzProductSoftware> e)
    {
      processInstalledItem(e.Item);
    }

    private void InstallManager_OnSoftwareInstallationFailed(
      object sender,
      OzEventArgs<OzProductSoftware, string> e)
    {
      processInstalledItem(e.Item1);
    }

    private void processInstalledItem(OzProductSoftware product)
    {
      if (product.StoreURL != _productInstalled.StoreURL
        || product.NamePlusVersion != _productInstalled.NamePlusVersion)
      {
        return;
      }
      // Both handlers are detached on the first matching result, so later events for the product
      // no longer reach this button.
      Ozeki.OzInstallManager.Instance.OnPartInstalled -= InstallManager_OnSoftwareInstalled;
      OzInstallManager.Instance.OnPartInstallationFailed -= InstallManager_OnSoftwareInstallationFailed;

      buttonEnabled(true);
    }

    private void buttonEnabled(bool isEnabled)
    {
      // Sets and refreshes every time, even when the state is unchanged.
      this.Enabled = isEnabled;
      this.Refresh();
    }

    public override void Dispose()
    {
      if (IsDisposed)
        return;
      lock (SYNC)
      {
        if (IsDisposed)
          return;
        OzInstallManager.Instance.OnPartInstalled -= InstallManager_OnSoftwareInstalled;
        OzInstallManager.Instance.OnPartInstallationFailed -= InstallManager_OnSoftwareInstallationFailed;
        base.Dispose();
      }
    }
  }
}
