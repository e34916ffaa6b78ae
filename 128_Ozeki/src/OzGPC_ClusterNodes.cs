namespace Ozeki
{
    /// <summary> This GPC displays the cluster computers' grid and its heading with an add button, which can be used to add a new computer to the grid. </summary>
    public class OzGPC_ClusterNodes : OzGPC_List
    {
        /// <summary>
        /// The cluster computers list constructor
        /// </summary>
        public OzGPC_ClusterNodes()
        {
            ItemDistance = "0";

            OzGPC_SectionTitle st = new OzGPC_SectionTitle(createComputersLabelWithAddButton());
            this.Add(st, "100%", "auto");
            // This assumes the Control admin view is a grid of cluster computers; any other type
            // makes the cast null and the next line throw.
            OzGPC_Grid<OzClusterComputer> grid = OzClusterComputerManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzClusterComputer>;
            grid.Display.HeadVisibility = OzVisibility.Hidden;
            grid.FilterManager.CheckBoxesVisible = OzVisibility.Hidden;
            grid.Model.IsFooterHidden = true;

            Add(grid, "100%", "auto");
            

        }

        /// <summary>
        /// Creates the label with the add button
        /// </summary>
        /// <returns>The GPC of the label with the add button</returns>
        private OzGPC createComputersLabelWithAddButton()
        {
            OzGPC_Label l = new OzGPC_Label("Computers");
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
            listview.AddItems(titleLink,addLink);
            return listview;

        }

        /// <summary>
        /// Creates a hyperlink from a GPC
        /// </summary>
        /// <param name="gpc">The GPC to create a hyperlink from</param>
        /// <returns>The GPC of hyperlink</returns>
        private OzGPC_Hyperlink Hyperlink(OzGPC gpc)
        {
            // The app name is URL-encoded because it is a path segment; the "Computers" action
            // matches OzAppCluster.PageName_Computers.
            OzGPC_Hyperlink result = new OzGPC_Hyperlink("/" + OzHttpUtility.UrlEncode(OzAppCluster.Instance.AppName) + "/?a=Computers", gpc);
            result.Target = OzTargetPage._self;
            result.CSS.Text.TextDecoration = TextDecoration.None;
            result.CSSUpdate();
            return result;
        }





    }
}
