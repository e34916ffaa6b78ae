namespace Ozeki
{
    /// <summary>
    /// Where a request for a page goes instead: a page name or a URL, and how it is reached. An
    /// entry made with the target alone shows that page in place.
    /// </summary>
    public class OzHttpRedirectionEntry
    {
        public string Target { get; set; }
        public OzHttpRedirectType Type { get; set; }

        public OzHttpRedirectionEntry(string target)
            : this(target, OzHttpRedirectType.Height404)
        {
        }

        public OzHttpRedirectionEntry(string target, OzHttpRedirectType type)
        {
            Target = target;
            Type = type;
        }

        public override string ToString()
        {
            return Type + " -> " + Target;
        }
    }
}
