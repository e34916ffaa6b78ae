/*
 * Navigation page with a single node: the engine icon, whose content is shown when the node is
 * selected. Content is stored on the server side, and the page adds the SystemInformation
 * stylesheet to the base head elements.
 */
using System.Collections.Generic;
using Ozeki.BasicControls;
using Ozeki.Gui;
using Ozeki.Libs.Ajax;
using Ozeki.Terminal;

namespace Ozeki
{
	public class Page_RouterSubmitRefs : OzGPC_NavigationPanel
	{

        //---------------------------------------------------------------
        public Page_RouterSubmitRefs() : base(OzContentStoreMode.ServerSide)
        //---------------------------------------------------------------
        {

            OzGPC_Engine_Icon engineIcon = new OzGPC_Engine_Icon();

            this.AddNode(engineIcon, engineIcon.Content);
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();

            // The stylesheet is added to the base list, so the base head elements are kept.
            elements.Add(new OzHtmlHead_CSS("SystemInformation.css"));

            return elements;
        }
    }
}
