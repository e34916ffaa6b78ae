/*
 * A "Download" button that passes its product to the install-ready manager's RequestInstall and
 * then disables itself. It also starts disabled when that manager already has the product queued.
 */
using Ozeki.Ext.Sales.FeatureManager;
using Ozeki.Ext.Services.Base;

namespace Ozeki
{
  public class OzGPC_Button_DownloadOnly : OzGPC_Button
  {
    private readonly OzProductSoftware _software;

    public OzGPC_Button_DownloadOnly(OzProductSoftware software)
      : base("Download")
    {
      this._software = software;
      if (OzInstallReadyManager.Instance.IsInQueue(software))
      {
        enableButton(false);
      }
    }

    public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
    {
      OzInstallReadyManager.Instance.RequestInstall(_software, true);
      enableButton(false);

      return OzEventPropagation.Continue;
    }

    private void enableButton(bool isEnabled)
    {
      // Skips the redraw when the button is disposed or already in the requested state.
      if (IsDisposed || this.Enabled == isEnabled)
      {
        return;
      }
      this.Enabled = isEnabled;
      this.Refresh();    
    }
  }
}
