/*
 * Holds the root of the site map and the page names used for its nodes, along with event data for
 * when a child node is added. OzSiteMap creates the root node, named Home, the first time Instance
 * is read. At that point it grants the administrator and system user groups access to it.
 * OzGSNChildAddedArgs carries the new child with its visibility and icon.
 */
using System;

namespace Ozeki
{
	public class OzGSNChildAddedArgs : EventArgs
	{
		public OzGSN Child { get; private set; }
		public OzVisibility Visible { get; private set; }
		public string Icon { get; private set; }
		/// <summary>
		/// Visibility defaults to Visible and the icon to an empty string.
		/// </summary>
		public OzGSNChildAddedArgs(OzGSN child, OzVisibility visibility = OzVisibility.Visible, string icon = "")
		{
			Child = child;
			Visible = visibility;
			Icon = icon;
		}
	}

	public class OzSiteMap
	{
		/// <summary>
		/// Stays null until Instance is first read.
		/// </summary>
		private static OzGSN _instance = null;
		public const string PageName_Home = "Home";
		public const string PageName_FileMenu = "File";
		public const string PageName_Desktop = "Desktop";
		public const string PageName_Login = "Login";
		public const string PageName_EditMenu = "Edit";
		public const string PageName_ViewMenu = "View";
		public const string PageName_SettingsMenu = "Settings";
		public const string PageName_ConnectionsMenu = "Connections";
		public const string PageName_HelpMenu = "Help";
		public const string PageName_Details = "Details";
		public const string PageName_Configure = "Configuration";
		public const string PageName_Events = "Events";
		public const string PageName_Expired = "Expired";
		public const string PageName_Activation = "Activation";
		public const string PageName_Activation_Empty = "License";
		public const string PageName_404 = "404";
		public const string PageName_Ports = "Ports";

		public static OzGSN Instance
		{
			get {
				// The default groups are added only when the root is created, so later reads do
				// not add them again.
				if (_instance == null) {
					_instance = new OzGSN (PageName_Home);
					addDefaultPrivileges();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Writes to _instance directly, so it has to run after Instance has assigned it.
		/// </summary>
		private static void addDefaultPrivileges()
		{
			_instance.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			_instance.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
		}
	}
}
