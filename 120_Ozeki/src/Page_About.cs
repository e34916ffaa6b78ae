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
        public Page_About() : this((OzAppLabeling)null)
        {
        }

        /// <summary>
        /// The about page of an application, told by its labeling.
        /// </summary>
        public Page_About(OzApp app) : this(app?.Labels)
        {
        }

        /// <summary>
        /// The product's name, description and version (the labeling's, else the program's), with
        /// its web site, e-mail and copyright where the labeling has them.
        /// </summary>
        public Page_About(OzAppLabeling labeling)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "10px";
            AddClass("PageAbout");
            string product = labeling?.ProductName;
            Add(new OzGPC_Header(string.IsNullOrEmpty(product) ? "About" : "About " + product, OzHeaderType.H2));
            if (!string.IsNullOrEmpty(labeling?.ProductDescription))
                Add(new OzGPC_Label(labeling.ProductDescription));
            string version = labeling?.Version;
            Add(new OzGPC_Label("Version: " + (string.IsNullOrEmpty(version) ? OzFeatureMyComputer.MasterVersion : version)));
            if (!string.IsNullOrEmpty(labeling?.Website))
                Add(new OzGPC_Label("Web: " + labeling.Website));
            if (!string.IsNullOrEmpty(labeling?.Email))
                Add(new OzGPC_Label("E-mail: " + labeling.Email));
            if (!string.IsNullOrEmpty(labeling?.Copyright))
                Add(new OzGPC_Label(labeling.Copyright));
        }
    }
}
