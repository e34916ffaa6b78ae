/*
 * Navigation panel with two nodes: index 0 is the welcome page and index 1 is the Domain page, in
 * the order the constructor adds them. On each request IndexB picks the selected node first from a
 * request parameter, then from whether any chat server is installed, then from the welcome page
 * configuration.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
	#region Page_ChatServer_Domains

	public class Page_ChatServer_Domains : OzGPC_NavigationPanelWithIcons
	{
		public const string tabIndexParamName = "ChatServerTabIndex";

		Page_Welcome_ChatServer _welcomeGpc;

		void AddWelcomeNode()
		{
			var title = "Get started";
			var desc  = "Find out what a chat server can be used for";
			_welcomeGpc = new Page_Welcome_ChatServer();
			_welcomeGpc.OnGetStartedBtnClick += Welcome_OnGetStartedBtnClick;
			AddNode(CreatePanelNode(title, desc, "OzQuestion_TypeIcon.svg", _welcomeGpc));
		}

		void Welcome_OnGetStartedBtnClick(object sender, EventArgs e)
		{
			// Index 1 is the Domain node, the second node added in the constructor.
			SelectNode(1);
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			if (determineSelectedNodeByRequestParam(r))
			{
				base.IndexB(r);
				return;
			}

			// Once at least one chat server exists, the domain page is opened instead of the
			// welcome page.
			if (determineSelectedNodeByInstalledServers())
			{
				base.IndexB(r);
				return;
			}

			determineSelectedNodeByConfig();
			base.IndexB(r);
		}

		bool determineSelectedNodeByInstalledServers()
		{
			var query = OzSrvManager.Instance.Select().Where(x => x is OzSrvChat).Query();
			if (query.Count > 0)
			{
				SelectNode(1, false);
				return true;
			}

			return false;
		}

		bool determineSelectedNodeByConfig()
		{
			if (_welcomeGpc != null && _welcomeGpc.Config != null)
			{
				// Moves to the domain page only while the welcome node or nothing is selected and
				// the configuration asks for QuickStart. The method returns true even when it
				// leaves the selection unchanged.
				if (SelectedIndex < 1 && _welcomeGpc.Config.DisplayPage == OzPageType.QuickStart)
				{
					SelectNode(1, false);
				}

				return true;
			}

			return false;
		}

		bool determineSelectedNodeByRequestParam(OzHttpRequestParams r)
		{
			// The parameter is only used if it parses as an integer. Its value is passed to
			// SelectNode without checking that it is in range.
			if (r.RequestParamList.ContainsKey(tabIndexParamName) && Int32.TryParse(r.RequestParamList[tabIndexParamName], out int tabIndex))
			{
				base.SelectNode(tabIndex, false);
				return true;
			}

			return false;
		}

		void disposeWelcomeGpc()
		{
			if (_welcomeGpc != null)
			{
				_welcomeGpc.OnGetStartedBtnClick -= Welcome_OnGetStartedBtnClick;
				_welcomeGpc.Dispose();
				_welcomeGpc = null;
			}
		}

		public Page_ChatServer_Domains()
			: base(OzContentStoreMode.ClientSide)
		{
			CSS.Box.Width = "100%";
			CSSUpdate();

			AddWelcomeNode();
			AddDomainNode();
		}

		void AddDomainNode()
		{
			var title = "Domain";
			var desc = "Create a chat domain for your company or your organization";
			var gpc = new Page_ChatDomains();
			AddNode(CreatePanelNode(title, desc, "PC_top_menu.svg", gpc));
		}

		#region Dispose

		/// <summary>
		/// Dispose resources
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed) { return; }
			lock (SYNC)
			{
				if (IsDisposed) { return; }
				disposeWelcomeGpc();
				base.Dispose();
			}
		}

		#endregion Dispose
	}
	#endregion Page_ChatServer_Domains
}
