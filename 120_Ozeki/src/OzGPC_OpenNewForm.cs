namespace Ozeki
{
    // OzGPC_OpenNewForm
    public class OzGPC_OpenNewForm : OzGPC_Hyperlink
    {
        /*------------------------------------
            constructors
        ------------------------------------*/

        // Default constructor
        public OzGPC_OpenNewForm()
        {

        }

        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the given href
        public OzGPC_OpenNewForm(string href) : base(href)
        {

        }

        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the provided href and title string
        // Note: title text converted to OzGPC_Label anyway
        // Note: TargetPage is set to page
        public OzGPC_OpenNewForm(string href, string title) : base(href, new OzGPC_Label(title), OzTargetPage._self)
        {

        }

        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the provided href and linkTitle OzGPC object.
        // Note: TargetPage is set to page
        public OzGPC_OpenNewForm(string href, OzGPC title) : base(href, title, OzTargetPage._self)
        {

        }

        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the given type and href + title string
        public OzGPC_OpenNewForm(System.Type type, string href, string title) : this(type.Name, href, title)
        {

        }
        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the given type name and href + title string
        public OzGPC_OpenNewForm(string typeName, string href, string title) : this(typeName, href, new OzGPC_Label(title))
        { }

        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the given type and href + OzGPC title
        public OzGPC_OpenNewForm(System.Type type, string href, OzGPC title) : this(type.Name, href, title)
        { }

        // OzGPC_OpenNewForm
        // Constructs a new OzGPC_OpenNewForm object from the given type name and href + OzGPC title
        // Note: TargetPage is set to page
        public OzGPC_OpenNewForm(string typeName, string href, OzGPC title) : base(href, title, OzTargetPage._self)
        {
            // SetHref is a virtual call from a constructor. A subclass override runs before that
            // subclass's own constructor body, so it must not depend on fields set there.
            SetHref(typeName);
        }

        /*------------------------------------
        functions
        ------------------------------------*/

        // Builds and sets href param to add query param to the opened object.
        protected virtual void SetHref(string name)
        {
            // The value is appended each call, so repeated calls add repeated parameters. The
            // constructors taking only href and a title never call this, which leaves the href
            // unchanged.
            Href += GetOpenLink(name);
        }

        // Gets open link with passed type name
        public static string GetOpenLink(string name)
        {
            // encode
            string nameEncoded = OzHttpUtility.UrlEncode(name);

            // The name is URL-encoded so that spaces, '&' and '=' cannot break the query string.
            // The leading '&' assumes the href already contains a '?'.
            return "&type=" + nameEncoded;
        }
    }
}
