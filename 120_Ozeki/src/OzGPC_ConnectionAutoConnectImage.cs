/*
 * Renders an empty container whose CSS class pair, from its own style sheet, marks a connection as
 * auto-connecting or not.
 */
using System.Collections.Generic;

namespace Ozeki {
	internal class OzGPC_ConnectionAutoConnectImage
		: OzGPC_Container {
		protected override List<OzHtmlHead> HeadElements() {
			var heads = base.HeadElements();
			heads.Add(new OzHtmlHead_CSS("ConnectionAutoConnectImage.css"));
			return heads;
		}

		public OzGPC_ConnectionAutoConnectImage(bool isAutoConnect) : base() {
			if (isAutoConnect) {
				Class = "ConnectionAutoConnectImage ConnectionAutoConnect";
			}
			else {
				Class = "ConnectionAutoConnectImage ConnectionNotAutoConnect";
				return;
			}
		}
	}
}
