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
            Labeling = labeling;
            LoadAboutInformation();
        }

        /// <summary>
        /// The labeling the page tells of; null tells the program's own name and version.
        /// </summary>
        protected OzAppLabeling Labeling;

        /// <summary>
        /// The about information of the labeling; a page that tells its own overrides it.
        /// </summary>
        protected virtual void LoadAboutInformation()
        {
            OzAppLabeling labeling = Labeling;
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

        /// <summary>
        /// Each showing of the page tells the labeling as it is now (e.g. renamed by White Label).
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            UpdateOnIndex(r);
            base.IndexB(r);
        }

        protected virtual void UpdateOnIndex(OzHttpRequestParams r)
        {
            Clear(true);
            LoadAboutInformation();
        }

        /// <summary>
        /// A product's own about text: its logo, company and product name, description, version
        /// (the program's when empty), web site, e-mail, copyright and further information.
        /// </summary>
        protected void AddProductDescription(string company, string product, string version, string description,
            string website, string email, string copyright, string logo, string moreInformation)
        {
            if (!string.IsNullOrEmpty(logo))
                Add(new OzGPC_Image(logo));
            Add(new OzGPC_Header(((company ?? "") + " " + (product ?? "")).Trim(), OzHeaderType.H2));
            if (!string.IsNullOrEmpty(description))
                Add(new OzGPC_Label(description));
            Add(new OzGPC_Label("Version: " + (string.IsNullOrEmpty(version) ? OzFeatureMyComputer.MasterVersion : version)));
            if (!string.IsNullOrEmpty(website))
                Add(new OzGPC_Label("Web: " + website));
            if (!string.IsNullOrEmpty(email))
                Add(new OzGPC_Label("E-mail: " + email));
            if (!string.IsNullOrEmpty(copyright))
                Add(new OzGPC_Label(copyright));
            if (!string.IsNullOrEmpty(moreInformation))
                Add(new OzGPC_Label(moreInformation));
        }
    }
}
