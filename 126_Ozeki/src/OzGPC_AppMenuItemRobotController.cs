/*
 * Menu entry with a label and icon, rendered as a list item that runs its OnClickJS script on
 * click; the link's javascript:void(0) href does not navigate.
 */
using System.Text;

namespace Ozeki
{
    internal class OzGPC_AppMenuItemRobotController : OzGPC_MenuItemResponsive
    {
        public OzGPC_AppMenuItemRobotController(string name, string icon) : base(null, name, null, null)
        {
            SetIcon(icon);
        }

        public override string IndexAsHTML(OzHttpRequestParams requestParams)
        {
            StringBuilder s = new StringBuilder();
            s.Append("<li onclick=\"" + OnClickJS + "\"><a href=\"javascript:void(0)\">")
                .Append(Model.Label)
                .Append("</a></li>");
            return s.ToString();
        }
    }
}
