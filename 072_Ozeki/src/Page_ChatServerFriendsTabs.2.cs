/*
 * Builds a page with two top tabs, Relay and Client. Each holds its own left-side tab control with
 * a friendships page and a friends page, laid out at full width with each inner tab at full
 * height.
 */
namespace Ozeki
{
	internal class Page_ChatServerFriendsTabs : OzGPC_TabControl
	{
		public Page_ChatServerFriendsTabs()
			: base(TabPosition.Top, TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
		{
			CSS.Box.Width = "100%";
			CSSUpdate();

			addTabPage_FriendshipsAtRelay();
			addTabPage_FriendshipsAtClient();
		}

		/// <summary>
		/// The inner control is created first and filled with its two pages. Only after that is it
		/// wrapped in a single tab and added to this outer control.
		/// </summary>
		void addTabPage_FriendshipsAtRelay()
		{
			var friendshipsAndFriendsTab = new OzGPC_TabControl(TabPosition.Left, TabControlStyle.Fullpage, OzContentStoreMode.ClientSide);
			friendshipsAndFriendsTab.CSS.Box.Width = "100%";
			CSSUpdate();

			var friendshipsGpc = new Page_ChatServer_FriendshipsAtRelay();
			var friendshipsTabPage = new OzGPC_TabItem("Friendhsips at relay", friendshipsGpc);
			friendshipsTabPage.CSS.Box.Height = "100%";
			friendshipsTabPage.CSSUpdate();
			friendshipsAndFriendsTab.AddTab(friendshipsTabPage);

			var friendsGpc = new Page_ChatServer_FriendsAtRelay();
			var friendsTabPage = new OzGPC_TabItem("Friends at relay", friendsGpc);
			friendsTabPage.CSS.Box.Height = "100%";
			friendsTabPage.CSSUpdate();
			friendshipsAndFriendsTab.AddTab(friendsTabPage);

			// The whole inner tab control becomes the content of one outer tab.
			var friendshipsAndFriendsPage = new OzGPC_TabItem("Relay", friendshipsAndFriendsTab);
			AddTab(friendshipsAndFriendsPage);
		}

		/// <summary>
		/// Same structure as the relay tab, but with the client-side friendship and friend pages.
		/// </summary>
		void addTabPage_FriendshipsAtClient()
		{
			var friendshipsAndFriendsTab = new OzGPC_TabControl(TabPosition.Left, TabControlStyle.Fullpage, OzContentStoreMode.ClientSide);
			friendshipsAndFriendsTab.CSS.Box.Width = "100%";
			CSSUpdate();

			var friendshipsGpc = new Page_ChatServer_FriendshipsAtClient();
			var friendshipsTabPage = new OzGPC_TabItem("Friendhsips at client", friendshipsGpc);
			friendshipsTabPage.CSS.Box.Height = "100%";
			friendshipsTabPage.CSSUpdate();
			friendshipsAndFriendsTab.AddTab(friendshipsTabPage);

			var friendsGpc = new Page_ChatServer_FriendsAtClient();
			var friendsTabPage = new OzGPC_TabItem("Friends at client", friendsGpc);
			friendsTabPage.CSS.Box.Height = "100%";
			friendsTabPage.CSSUpdate();
			friendshipsAndFriendsTab.AddTab(friendsTabPage);

			var friendshipsAndFriendsPage = new OzGPC_TabItem("Client", friendshipsAndFriendsTab);
			AddTab(friendshipsAndFriendsPage);
		}
	}
}
