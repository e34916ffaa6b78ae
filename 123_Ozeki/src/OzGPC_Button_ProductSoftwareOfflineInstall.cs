/*
 * A grid-cell button bound to one package file path. A click reopens the signed package from that
 * path on a background CPU job and, when a part can be read from it, queues that part with the
 * install manager. An empty path yields no part, so nothing is queued.
 */
namespace Ozeki
{
    public class OzGPC_Button_ProductSoftwareOfflineInstall : OzGPC_Button
    {
        private readonly string _fullPathPart;

        public OzGPC_Button_ProductSoftwareOfflineInstall(string fullPathPart) : base("Install")
        {
            _fullPathPart = fullPathPart;

            Class = "OzBlueControlButton OzControlButton";
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
	        OzFeatureBackground.Instance.Run("OzGPC_Button_ProductSoftwareOfflineInstall/CallOnClick", OzJobClass.CPU_Sync, 
		         () =>
	         {
		         var part = getPart();

		         if (part != null)
		         {
			         OzInstallManager.Instance.Add(part);
		         }
	         });

	        // Kill stops the click from propagating further; the install job runs on its own, and
	        // its outcome is not returned here.
	        return OzEventPropagation.Kill;
        }

        private OzProductSoftware getPart()
        {
            if (string.IsNullOrEmpty(_fullPathPart))
            {
                return null;
            }

            var signedProductSoftware = new OzProductSoftwareSigned(_fullPathPart);

            if (signedProductSoftware == null)
            {
                return null;
            }

            return signedProductSoftware.Part;
        }
    }
}
