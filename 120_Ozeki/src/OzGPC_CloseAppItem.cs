/*
 * Renders an Exit menu entry as a list item whose click forwards to the page element with id
 * CloseApp; its label, built by SetIcon, is an image tag followed by the text.
 */
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_CloseAppItem : OzGPC_MenuItemResponsive
    {
        public OzGPC_CloseAppItem() : base(null, "Exit", null, null)
        {
            SetIcon("exit_icon.svg");
        }

        public override string IndexAsHTML(OzHttpRequestParams requestParams)
        {
            StringBuilder strB = new StringBuilder();
            strB.Append("<li onclick=\"$('#").Append("CloseApp").Append("').click();\"><a href=\"#\">");
            strB.Append(Model.Label).Append("</a></li>");
            return strB.ToString();
        }
    }
}
