namespace Ozeki
{
    /// <summary> This GPC displays the cluster services' grid and its heading with an add button, 
    /// which can be used to add a new service to the grid. </summary>
    public class OzGPC_ClusterServices : OzGPC_List
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public OzGPC_ClusterServices()
        {
            ItemDistance = "0";

            OzGPC_Label l = new OzGPC_Label("Services");
            l.CSS.Color.Color = OzColor.Black;
            l.CSS.Text.FontSize = "24px";
            l.CSS.Text.FontWeight = OzFontWeight.Bold;
            l.CSSUpdate();
            OzGPC_Hyperlink titleLink = Hyperlink(l);

           
            OzGPC_Image image = new OzGPC_Image("addbutton.svg");
            image.CSS.Box.Height = "22px";
            image.CSSUpdate();

            OzGPC_Hyperlink addLink = Hyperlink(image);
            OzGPC_List listview = new OzGPC_List();
            listview.Orientation = OzListItemType.Horizontal;
            listview.ItemDistance = "5px";
            listview.CSS.Box.AlignItems = BoxAlignItems.Center;
            listview.CSSUpdate();
            listview.AddItems(titleLink, addLink);

            OzGPC_SectionTitle st = new OzGPC_SectionTitle(listview);
            this.Add(st, "100%", "auto");
            // The "Stop/Start" column is hidden, so this overview lists services without start and
            // stop controls; the cast assumes the admin view is this grid type.
            OzGPC_Grid<DormeTorWithStartStop> grid = OzSynchronizedServiceManagerSelected.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<DormeTorWithStartStop>;
            grid.Display.IgnoreProperties = new System.Collections.Generic.List<string>() { "Stop/Start" };
            grid.Display.HeadVisibility = OzVisibility.Hidden;
            grid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
            grid.Model.IsFooterHidden = true;
            grid.CSS.Box.OverflowX = BoxOverflow.Scroll;
            grid.CSSUpdate();
            Add(grid, "100%", "auto"); 
        }

        /// <summary>
        /// Creates a hyper link out of an GPC
        /// </summary>
        /// <param name="gpc">The GPC to create a hyperlink from</param>
        /// <returns>The GPC of the hyperlink</returns>
        private OzGPC_Hyperlink Hyperlink(OzGPC gpc)
        {
            // The action text must match OzAppCluster.PageName_SynchronizedServices, including its
            // space, for the link to open that page.
            OzGPC_Hyperlink result = new OzGPC_Hyperlink("/" + OzHttpUtility.UrlEncode(OzAppCluster.Instance.AppName) + "/?a=Synchronized services", gpc);
            result.Target = OzTargetPage._self;
            result.CSS.Text.TextDecoration = TextDecoration.None;
            result.CSSUpdate();
            return result;
        }
    }
}
