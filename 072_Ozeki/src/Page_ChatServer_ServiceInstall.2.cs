/*
 * Page with a section title above an installer list for OzChatUserBase types. Each request calls
 * Show on the list again before the page renders.
 */
using System;

namespace Ozeki
{
	public class Page_ChatServer_ServiceInstall : OzGPC_List
	{
		Type _installType;
		OzGPC_InstallSolo _installList;

		public Page_ChatServer_ServiceInstall()
		{
			setup();

			Add(createTitle());

			_installType = typeof(OzChatUserBase);
			_installList = new OzGPC_InstallSolo(_installType);

			Add(_installList, "100%", "100%");
		}

		void setup()
		{
			CSS.Box.Padding = "10px";
			CSSUpdate();
		}

		OzGPC createTitle()
		{
			var title = "Install a chat service";
			var desc = "The following automated chat users, provide great ways to extend the functionality of your chat network. They allow you to add value and to make you chat system smarter. For example you can connect your IT systems (such as SQL database servers, HTTP applications) to the chat server to send and receive chat messages from business procedures automatically.";

			var gpcSectionTitle = new OzGPC_SectionTitle(title, desc);
			return gpcSectionTitle;
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			// Runs on every request so the list reflects the current state before the base class
			// renders it.
			_installList.Show(_installType);
			base.IndexB(r);
		}
	}
}
