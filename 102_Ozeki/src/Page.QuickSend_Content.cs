/*
 * SMS quick-send page built on the generic quick-send content page, which adds the predefined
 * message and new-line flag properties to its required list.
 */
using Ozeki;
using Ozeki.Core.General;
using Ozeki.Libs.HTML;
namespace Ozeki
{
    public class Page_QuickSend_SMS : Page_QuickSend_Content<OzSMSQuickStart, OzQuickSMSMessage>
    {
        public Page_QuickSend_SMS() : base()
        {
            base.RequiredProperties.Add("PreDefinedMsg");
            base.RequiredProperties.Add("IncludeNewLineChars");
        }
    }
}
