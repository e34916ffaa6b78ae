
/*
 * A list item is a container whose model renders with the li tag. Its content is either a
 * component or a string. A string first goes through CyneTraStrings.HtmlSpecialChars and is then
 * wrapped as raw HTML. ToString returns the content's text.
 */
namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_LI_Model), "LI")]
    public class OzGPC_LI : OzGPC_Container
    {
        public OzGPC_LI_Model Model => base.Model as OzGPC_LI_Model;
        public OzGPC_LI(OzGPC content) : base(content)
        {}
        public OzGPC_LI(string content) : base(new OzGPC_HtmlRaw(CyneTraStrings.HtmlSpecialChars(content)))
        {}
        public override string ToString()
        {
            return Content.ToString();
        }
    }
    public class OzGPC_LI_Model : OzGPC_Container_Model
    {
        public OzGPC_LI_Model()
        {
            Tag = "li";
        }
    }
}
