namespace Ozeki
{
    /// <summary>
    /// The about page: the product's version.
    /// </summary>
    [OzA_NiceTypeName("About")]
    [OzA_Icon("OzekiLogo_top_menu.svg")]
    [OzA_Description("Version information.")]
    public class Page_About : OzGPC_List
    {
        public Page_About()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "10px";
            AddClass("PageAbout");
            Add(new OzGPC_Header("About", OzHeaderType.H2));
            Add(new OzGPC_Label("Version: " + OzFeatureMyComputer.MasterVersion));
        }
    }
}
