/*
 * Install button shown beside an available part update. Clicking it queues a background network
 * job that finds the store client whose Url matches the update's StoreClientUrl. The job asks that
 * client to download the part by name and version for installation, and the click goes on
 * propagating without waiting for the job.
 */
using Ozeki.Base;

using Ozeki.Common;


using System.Linq;

namespace Ozeki
{
    public class OzGPC_ButtonUpdatePartInstall : OzGPC_Button
    { 
        private readonly OzPartAvailableUpdate _partAvailable;
        public OzGPC_ButtonUpdatePartInstall(OzPartAvailableUpdate partAvailable) 
            : base("Install")
        {
            _partAvailable = partAvailable;
            Class = "OzBlueControlButton OzControlButton";
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            OzFeatureBackground.Instance.Run("OzGPC_ButtonUpdatePartInstall/CallOnClick", OzJobClass.Net_Sync, () =>
            {
                // If no store client has a matching Url, the job does nothing.
                var store = OzStoreClientManager.Instance.FirstOrDefault(x => x.Url == _partAvailable.StoreClientUrl);
                store?.DownloadPartForInstallation(_partAvailable.NamePlusVersion, 100, true);
            }
                );
            return OzEventPropagation.Continue;
        }
    }
}
