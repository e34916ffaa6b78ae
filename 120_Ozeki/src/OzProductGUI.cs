/*
 * Builds the GUI's site map by adding fixed top-level menu entries and then letting the feature
 * manager add its own nodes; subclasses can override either step.
 */
using System.IO;
using Newtonsoft.Json.Linq;

using Ozeki.Libs;

using Ozeki;
using Ozeki.Gui;

using Ozeki.Common;


namespace Ozeki
{
    public class OzProductGUI : OzHttpResponseGenerator
    {
        /// <summary>
        /// Without a layout argument, a new default layout object is passed to the base generator.
        /// </summary>
        public OzProductGUI() : base(new OzGPL_Default()) { }

        public OzProductGUI(OzGPLBase layouty) : base(layouty) { }

        public virtual void AddSitemap_MainMenuItems()
        {
            OzSiteMap.Instance.AddChild("File", OzVisibility.Visible, "");

            OzSiteMap.Instance.AddChild("Edit", OzVisibility.Visible, "");

            OzSiteMap.Instance.AddChild("Settings", OzVisibility.Visible, "");


            OzSiteMap.Instance.AddChild("Help", OzVisibility.Visible, "");

            // Unlike the four menu entries above, this node is added as hidden.
            OzSiteMap.Instance.AddChild("Details", OzVisibility.Hidden, "");
        }


        public virtual void AddSitemap_RegisteredItems()
        {
            OzFeatureManager.Instance.AddFeatureSitemapNodes();
        }
    }
}
