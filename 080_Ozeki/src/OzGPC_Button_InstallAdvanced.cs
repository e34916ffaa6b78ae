/*
 * An install or update button that follows one product through the install manager's events and
 * shows progress across the product's dependencies. If the product is already installed or queued
 * when the button is built, the constructor shows that state. Otherwise the button waits for the
 * product to be added to the install queue. PrepareForInstallation builds the dependency list,
 * sizes the bar and replaces the product-added handler with the dependency and part-completion
 * handlers. The product's own result ends tracking: success shows a finished state, while failure
 * turns the button red and listens for the product being queued again.
 */
using System;
using System.Collections.Generic;
using Ozeki.Ext.Sales.FeatureManager;
using Ozeki.Ext.Services.Installer;
using Ozeki.Ext.Services.Base;

namespace Ozeki
{
	public class OzGPC_Button_InstallAdvanced : OzGPC_ButtonWithProgress
	{
    protected readonly OzProductSoftware Software;
    /// <summary>
    /// Holds the NamePlusVersion names of parts still to install plus pending updates; the progress
    /// handlers use it to decide whether an event concerns this button.
    /// </summary>
    List<string> _dependencies = new List<string>();

    public OzGPC_Button_InstallAdvanced(OzProductSoftware software)
      : this(software, "Install", "OzBlueControlButton OzControlButton")
    {
    }

    public OzGPC_Button_InstallAdvanced(OzProductSoftware software, string label, string htmlClass)
      : base(label, htmlClass)
    {
      Software = software;
      // If LoadProgress already handled the state, the product-added subscription is skipped; in
      // the installed case no install events are followed at all.
      if (LoadProgress())
        return;

      OzInstallManager.Instance.OnItemAdded += InstallManager_OnItemAdded_Product;
    }

    /// <summary>
    /// Returns true when it set the display itself: an installed product shows as finished, and a
    /// queued product with a known store starts progress tracking. Returns false when neither
    /// applies, or when the product is queued but no store is found for it.
    /// </summary>
    protected virtual bool LoadProgress()
    {
      if (OzInstalledManager.Instance.IsInstalled(Software))
      {
        DisplayInstallationFinished();
        return true;
      }
      else
      {
        if (OzInstallManager.Instance.IsInQueue(Software))
        {
          OzStoreClient store;
          if (!TryFindStore(out store))
            return false;

          PrepareForInstallation(store);
          return true;
        }
        return false;
      }
    }

    protected override void Button_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      ButtonEnabled(false);
      // The store lookup, the dialog and the queueing run on a background job, so the click
      // handler returns at once. The button is disabled first to block a second click in the
      // meantime.
      OzFeatureBackground.Instance.Run("OzGPC_Button_InstallAdvanced/Button_OnClick", OzJobClass.CPU_Sync, () =>
      {
        OzGPC_InstallationDialog.ShowDialog(this);
        OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Information, "*********************************************************************");
        OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Information, "* Install request: " + Software.NamePlusVersion);
        OzLogger.Log(OzFeatureInstaller.Instance.LogSource, LogLevel.Information, "*********************************************************************");

        OzStoreClient store;
        if (!TryFindStore(out store))
        {
          DisplayInstallationFailed();
          return;
        }

        PrepareForInstallation(store);

        OzGPC_InstallationDialog.SetupInstallation(this, Software.ProductHeader, _dependencies.ToArray());

        // Handlers and the dialog are set up before these install requests, so any queue or
        // completion events that follow the requests find them in place.
        OzStoreClientManager.Instance.InstallUpdates(true);
        OzInstallReadyManager.Instance.RequestInstall(Software, false);
      });
    }

    protected void PrepareForInstallation(OzStoreClient store)
    {
      ButtonEnabled(false);
      InitProgressBar();
      UpdateDependencies(store, ref _dependencies);
      AddUpdatesToDependencies(store, ref _dependencies);

      // Each dependency advances the bar twice, once when it enters the install queue and once
      // when it installs. For example, 3 dependencies give a maximum of 6.
      SetProgressBarMax(_dependencies.Count * 2);
      OzInstallManager.Instance.OnItemAdded -= InstallManager_OnItemAdded_Product;
      OzInstallManager.Instance.OnItemAdded += InstallManager_OnItemAdded_Dependency;
      OzInstallManager.Instance.OnPartInstalled += InstallManager_OnSoftwareInstalled;

      OzInstallManager.Instance.OnPartInstallationFailed += InstallManager_OnSoftwareInstallationFailed;
    }

    protected virtual void UpdateDependencies(OzStoreClient store, ref List<string> dependencies)
    {
      OzInstallManager.Instance.GetAllDependencies(store, Software.NamePlusVersion, ref dependencies);
      List<string> partsInstalled = OzInstalledManager.Instance.GetInstalledParts();
      // Parts that are already installed are dropped so they do not count toward the bar maximum.
      dependencies.RemoveAll((x) => partsInstalled.Contains(x));
    }

    protected virtual void AddUpdatesToDependencies(OzStoreClient store, ref List<string> dependencies)
    {
      List<OzProductInfoOnStoreServer> updates = OzStoreClientManager.Instance.GetUpdates();
      if (updates.Count == 0)
        return;
      foreach (OzProductInfoOnStoreServer update in updates)
      {
        // Skips names already listed, so an update that is also a dependency is counted only once.
        if (!dependencies.Contains(update.NamePlusVersion))
          dependencies.Add(update.NamePlusVersion);
      }
    }

    protected bool TryFindStore(out OzStoreClient store)
    {
      return OzStoreClientManager.Instance.TryGetStore(Software, out store);
    }

    public override void Dispose()
    {
      if (IsDisposed)
        return;
      // The check is repeated under the lock, and events are removed before the base class
      // disposes the children.
      lock (SYNC)
      {
        if (IsDisposed)
          return;
        unsubscribeFromEvents();
        base.Dispose();
      }
    }

    private void unsubscribeFromEvents()
    {
      OzInstallManager.Instance.OnItemAdded -= InstallManager_OnItemAdded_Product;
      OzInstallManager.Instance.OnItemAdded -= InstallManager_OnItemAdded_Dependency;
      OzInstallManager.Instance.OnPartInstalled -= InstallManager_OnSoftwareInstalled;
      OzInstallManager.Instance.OnPartInstallationFailed -= InstallManager_OnSoftwareInstallationFailed;
    }

    // ==============================================
    // CALLBACK
    // ==============================================

    private void InstallManager_OnItemAdded_Product(object sender, OzEventArgs<OzInstallQueueItem> e)
    {
      // Matches on both store URL and NamePlusVersion. The handler removes itself before
      // preparing, so a repeated queue entry does not run preparation again.
      if (e.Item.Software.StoreURL != Software.StoreURL || e.Item.Software.NamePlusVersion != Software.NamePlusVersion)
        return;

      OzInstallManager.Instance.OnItemAdded -= InstallManager_OnItemAdded_Product;
      OzStoreClient store;
      if (!TryFindStore(out store))
        return;
      PrepareForInstallation(store);
    }

    private void InstallManager_OnItemAdded_Dependency(object sender, OzEventArgs<OzInstallQueueItem> e)
    {
      if (e.Item.Software.StoreURL != Software.StoreURL || !_dependencies.Contains(e.Item.Software.NamePlusVersion))
        return;

      Progress.Progress++;
      Progress.Refresh();
    }


    private void InstallManager_OnSoftwareInstalled(object sender, OzEventArgs<OzProductSoftware> e)
    {
      processInstalledItem(e.Item, true);
    }

    private void InstallManager_OnSoftwareInstallationFailed(object sender, OzEventArgs<OzProductSoftware, string> e)
    {
      processInstalledItem(e.Item1, false);
    }

    private void processInstalledItem(OzProductSoftware software, bool success)
    {
      // Events from other stores are ignored; the product itself is checked before the dependency
      // list.
      if (software.StoreURL != Software.StoreURL)
        return;
      if (processInstalledItemProduct(software, success))
      {
        return;
      }
      processInstalledItemDep(software, success);
    }

    private bool processInstalledItemProduct(OzProductSoftware software, bool success)
    {
      if (software.NamePlusVersion != Software.NamePlusVersion)
      {
        return false;
      }

      // The product's own result ends tracking, and all four install manager handlers are removed.
      unsubscribeFromEvents();
      if (success)
      {
        DisplayInstallationFinished();
        return true;
      }

      DisplayInstallationFailed();
      // Listening again for the product being queued lets a later retry start tracking anew.
      OzInstallManager.Instance.OnItemAdded += InstallManager_OnItemAdded_Product;
      return true;
    }

    private bool processInstalledItemDep(OzProductSoftware item, bool success)
    {
      if (!_dependencies.Contains(item.NamePlusVersion)) { return false; }

      if (success)
      {
        Progress.Progress++;
        Progress.Refresh();
        return true;
      }

      // A single failed dependency ends tracking for the whole product, just as a product failure
      // does.
      unsubscribeFromEvents();
      DisplayInstallationFailed();
      OzInstallManager.Instance.OnItemAdded += InstallManager_OnItemAdded_Product;
      return true;
    }

    protected virtual void DisplayInstallationFinished()
    {
      // Removes the red failure style left by an earlier attempt, then restores the classes given
      // at construction.
      RemoveClassFromButton("OzRedControlButton OzControlButton");
      AddClassToButton(OriginalButtonClass);
      ButtonEnabled(false);
      Progress.Success();
    }

    protected virtual void DisplayInstallationFailed()
    {
      RemoveClassFromButton(OriginalButtonClass);
      AddClassToButton("OzRedControlButton OzControlButton");
      // The button is re-enabled so the user can retry; the bar stays hidden until the next
      // InitProgressBar.
      ButtonEnabled(true);
      HideProgressBar();
    }
  }
}
