/*
 * Builds a green "Open" button that links to the product's OpenURL, rewritten so the URL it sets
 * begins with https.
 */
using System;

namespace Ozeki
{
    public class OzGPC_Button_Open : OzGPC_Button_Url
    {
        public OzGPC_Button_Open(OzProductSoftware product)
        {
            this.Class = "OzGreenControlButton OzControlButton";
            this.Label = "Open";

            // A null, empty or whitespace-only OpenURL leaves the button with no URL set.
            if (string.IsNullOrWhiteSpace(product.OpenURL))
                return;

            setOpenUrl(product.OpenURL);
        }

        private void setOpenUrl(string openUrl)
        {
            if(openUrl.StartsWith("https://"))
            {
                this.SetUrl(openUrl);
                return;
            }

            if(openUrl.StartsWith("http://"))
            {
                openUrl = openUrl.Replace("http://", "https://");
                this.SetUrl(openUrl);
                return;
            }

            openUrl = "https://" + openUrl;
            this.SetUrl(openUrl);
        }
    }
}
