/*
 * A text area that turns client actions into events. A "ca" request parameter of "OnTyping" raises
 * OnTyping. "OnSendRequested" raises OnSendRequested with the whole request attached. The base
 * handler always runs first. The Call methods are virtual, so subclasses can change how the events
 * are raised.
 */
using System;

namespace Ozeki {
	public class OzGPC_ChatTextArea : OzGPC_TextArea {
		public OzGPC_ChatTextArea(string name, string value = "", string placeholder = "", int rows = 6, int cols = 35, int width = 340, bool spellcheck = true) :
		base(name, value, placeholder, rows, cols, width, spellcheck) {
		}

		public event EventHandler<EventArgs> OnTyping;
		public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnSendRequested;

		public override void OnClientActionReceived(OzHttpRequestParams request) {
			base.OnClientActionReceived(request);
			// The two checks are separate ifs, but a single "ca" value can match at most one of
			// them.
			if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnTyping") {
				CallOnTyping();
			}
			if (request.RequestParamList.ContainsKey("ca") && request.RequestParamList["ca"] == "OnSendRequested") {
				CallOnSendRequested(request);
			}
		}

		protected virtual void CallOnTyping() {
			OnTyping.Raise(this);
		}

		protected virtual void CallOnSendRequested(OzHttpRequestParams request) {
			OnSendRequested.Raise(this, new OzEventArgs<OzHttpRequestParams>(request));
		}
	}
}
