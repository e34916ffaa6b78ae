/*
 * Navigation page with a single engine tile whose content is its Page_Engine. It also adds
 * SystemInformation.css to the base head elements.
 */
namespace Ozeki
{
    public class Page_RouterSubmitRefs:OzGPC_NavigationPanel{
		public Page_RouterSubmitRefs():base(){
			OzGPC_Engine_Icon engineIcon = new OzGPC_Engine_Icon();
			AddNode(engineIcon,engineIcon.Content);
		}
		protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
		{
			var h = base.HeadElements();
			h.Add(new OzHtmlHead_CSS("SystemInformation.css"));
			return h;
		}
	}
}
