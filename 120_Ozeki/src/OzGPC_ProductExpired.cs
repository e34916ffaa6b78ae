using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A GPC class with a visual representation (HTML graphic user interface) that is partially designed and constructed by the developer, introducing the principal information of the developed version of the requested product (name, presentation), displaying too the copyright and possibly informing the user of the expiration of the development version and dedicating further website (and also providing useful links for activation purposes), if used for such reason; and that only provides internal logics to create and deploy its own HTML advertising section. 
    /// </summary>
    public class OzGPC_ProductExpired : OzGPC_List
    {
        /// <summary>
        /// A table which contains and organizes the informational elements.
        /// </summary>
        private OzGPC_Table _table;

        /// <summary>
        /// Overrides the default head elements.
        /// </summary>
        /// <returns>The list of the overriden head elements, with a CSS</returns>
        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            // The base head elements are kept, and the page stylesheet is appended to them.
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("ProductExpired.css"));
            return list;
        }

        /// <summary>
        /// The default constructor of OzGPC_ProductExpired class.
        /// Builds an object of type OzGPC_List.
        /// It includes a banner with the installed product's name and a message lines to inform the user that the license expired.
        /// In the banner there is a logo and a copyright notification at the end of the panel.
        /// In addition of announcing that the license has expired, there's a message that informs the user to login to see his license status if it is renewed.
        /// Activation process is also available and the link to load the activation form is at the bottom of the banner.       
        /// </summary>
        public OzGPC_ProductExpired()
        {
            this.AddClass("productExpired");

            // The product site link is built with plain http.
            string ozekiWebsiteUrl = @"http://" + Ozeki.Labeling.ProductWebsite;
            string oldText = @"<a href='" + ozekiWebsiteUrl + @"' target=_blank>" + ozekiWebsiteUrl + @"</a>";
            string licenseWarnText = @"To continue using this product you need a valid serial number. " +
                                      @"If you don't have a serial number, you may obtain one by purchasing a license at " + oldText + @". If you already have a serial number " +
                                      @"please click on the following link and enter it on the registration form.";
            
            _table = new OzGPC_Table(6, 2);
            _table.AddClass("productExpirationTable");
            {
                _table[0, 0].Element = new OzGPC_Label(Ozeki.Labeling.ProductTitleWithVersion + @"<br/><br/>License has expired!<br/><br/>");
                _table[0, 0].AddClass("licenseExpiredTitle");
                _table[0, 0].Colspan = 2;

                OzGPC_Image expIm = new OzGPC_Image(Ozeki.Labeling.OzekiLogo);
                expIm.AddClass("ozekiLogo");
                OzGPC_Label lbl = new OzGPC_Label(licenseWarnText);

                int r = 1;

                _table[r, 0].Element = expIm;
                _table[r, 0].AddClass("logoContrainerTD");
                _table[r, 1].Element = lbl;
                _table[r, 1].AddClass("topLbExpired");

                r++;

                // The same label instance is placed in two cells. The CSS classes topLbExpired and
                // bottomLbExpired decide which of them shows.
                _table[r, 0].Element = lbl;
                _table[r, 0].AddClass("bottomLbExpired");

                r++;

                _table[r, 0].Element = new OzGPC_Hyperlink(@"/?a=License", "Click here to enter your serial number...");
                _table[r, 0].AddClass("activationPageUrl");
                _table[r, 0].Colspan = 2;

                r++;

                _table[r, 0].Element = new OzGPC_Hyperlink(@"/?a=Login", "Click here to login...");
                _table[r, 0].AddClass("activationPageUrl");
                _table[r, 0].Colspan = 2;

                r++;
                _table[r, 0].Element = new OzGPC_Label(@"© Copyright 2000-" + DateTime.Now.Year + ". " + Ozeki.Labeling.CompanyName);
                _table[r, 0].Colspan = 2;
            }

            this.Add(_table);
            this.Add(new OzGPC_Hyperlink_BrowserURL());
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // The table owns all of its cell elements, so disposing it is the only child
                // cleanup done here.
                if (this._table != null)
                {
                    _table.Dispose();
                    _table = null;
                }
                base.Dispose();
            }
        }
    }
}
