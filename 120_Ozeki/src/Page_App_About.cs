/*
 * Builds a vertical about page from an application's labeling: a header with the product name,
 * then one label per non-empty labeling field in a fixed order, spaced 10px apart.
 */
namespace Ozeki
{
    /// <summary>
    /// The about page of an application: its product name, version, description, website, e-mail
    /// and copyright, taken from the application's labeling.
    /// </summary>
    [OzA_NiceTypeName("About")]
    [OzA_Icon("OzekiLogo_top_menu.svg")]
    public class Page_App_About : OzGPC_List
    {
        protected OzAppLabeling Labeling;

        /// <summary>
        /// A null app passes null labeling, so the constructor stops after the styling and leaves
        /// an empty page.
        /// </summary>
        public Page_App_About(OzApp app) : this(app?.Labels)
        {
        }

        public Page_App_About(OzAppLabeling labeling)
        {
            Labeling = labeling;
            Orientation = OzListItemType.Vertical;
            ItemDistance = "10px";
            AddClass("PageAbout");
            if (Labeling == null)
                return;
            Add(new OzGPC_Header(Labeling.ProductName, OzHeaderType.H2));
            addLine("Version: ", Labeling.Version);
            addLine("", Labeling.ProductDescription);
            addLine("Website: ", Labeling.Website);
            addLine("E-mail: ", Labeling.Email);
            addLine("", Labeling.Copyright);
        }

        private void addLine(string caption, string value)
        {
            // Null or empty values add no label, so a caption never appears alone; e.g. Version
            // "2.1" gives "Version: 2.1", while an empty Website gives nothing.
            if (string.IsNullOrEmpty(value))
                return;
            Add(new OzGPC_Label(caption + value));
        }
    }
}
