namespace Ozeki
{
    // OzGPC_OpenFormByName
    // GPC hyperlink that opens an OzForm by its registered type name.
    public class OzGPC_OpenFormByName : OzGPC_OpenNewForm
    {
        /*------------------------------------
            constructors
        ------------------------------------*/

        // Default constructor
        public OzGPC_OpenFormByName()
        {

        }

        // OzGPC_OpenFormByName
        // Constructs a new OzGPC_OpenFormByName object from the given href
        public OzGPC_OpenFormByName(string href) : base(href)
        {

        }

        // OzGPC_OpenFormByName
        // Constructs a new OzGPC_OpenFormByName object from the provided href and title string
        // Note: title text converted to OzGPC_Label anyway
        public OzGPC_OpenFormByName(string href, string title) : base(href, new OzGPC_Label(title))
        {

        }

        // OzGPC_OpenFormByName
        // Constructs a new OzGPC_OpenFormByName object from the provided href and linkTitle OzGPC object
        public OzGPC_OpenFormByName(string href, OzGPC title) : base(href, title)
        {

        }

        /// <summary>
        /// Only type.Name, without the namespace, goes into the link, so two form types with the
        /// same short name produce the same href.
        /// </summary>
        public OzGPC_OpenFormByName(System.Type type, string href, string title) : this(type.Name, href, title)
        {

        }

        public OzGPC_OpenFormByName(string typeName, string href, string title) : this(typeName, href, new OzGPC_Label(title))
        { }

        public OzGPC_OpenFormByName(System.Type type, string href, OzGPC title) : this(type.Name, href, title)
        { }

        /// <summary>
        /// SetHref is virtual, so this call appends "&amp;name=" and not "&amp;type=".
        /// </summary>
        public OzGPC_OpenFormByName(string typeName, string href, OzGPC title) : base(href, title)
        {
            SetHref(typeName);
        }

        /*------------------------------------
            functions
        ------------------------------------*/

        // Builds and sets href param to add query param to the opened object.
        protected override void SetHref(string name)
        {
            // The value is appended with no check for an existing query string or an existing name
            // parameter. Calling this twice adds the parameter twice.
            Href += GetOpenLinkForHref(name);
        }

        // Gets open link with passed name
        public static string GetOpenLinkForHref(string name)
        {
            // encode
            string nameEncoded = OzHttpUtility.UrlEncode(name);

            // The parameter always starts with '&', so the base href is expected to already
            // contain a '?'. For example, a type named "My Form" gives "&name=" followed by the
            // URL-encoded "My Form".
            return "&name=" + nameEncoded;
        }
    }
}
