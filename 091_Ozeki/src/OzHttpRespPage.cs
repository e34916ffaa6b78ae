using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A rendered page or component: its HTML body, and the head elements and onload scripts it
    /// needs.
    /// </summary>
    public class OzHttpRespPage
    {
        public string Body = "";
        public string Title;
        public List<OzHtmlHead> Heads = new List<OzHtmlHead>();
        public List<string> OnLoads = new List<string>();

        public OzHttpRespPage()
        {
        }

        public OzHttpRespPage(string body)
        {
            Body = body ?? "";
        }

        public override string ToString()
        {
            return Body;
        }
    }
}
