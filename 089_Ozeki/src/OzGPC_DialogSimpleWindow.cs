/*
 * Dialog window variant that adds the DialogSimpleWindow stylesheet and CSS class; both
 * constructors run init, so either way of creating it gets the class.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_DialogSimpleWindow : OzGPC_DialogWindow
	{
		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> head = base.HeadElements();
			head.Add(new OzHtmlHead_CSS("DialogSimpleWindow.css"));
			return head;
		}
		public OzGPC_DialogSimpleWindow()
		{
			init();
		}
		public OzGPC_DialogSimpleWindow(string id) : base(id)
		{
			init();
		}
		void init()
		{
			AddClass("DialogSimpleWindow");
		}
	}
}
