/*
 * Defines the Snap app as a single shared object that the host loads and installs. It builds its
 * sitemap: a root node for administrators, a Home page, and a SnapMain layout that system users
 * may also open. Incoming non-system messages are passed on through OnMessageReceived, and
 * outgoing ones raise OnMessageSent before they are sent. Each Home URL, with or without a File
 * handle, counts as a separate app instance, named after the file it opens.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "FenreRaSnap", Namespace = "Ozeki")]
	[OzA_Icon("FenreRaSnap_Mini.svg")]
	public class FenreRaSnap : OzApp, IBrowserConnection
	{
		#region Singleton

		public FenreRaSnap()
		{
		}

		private static FenreRaSnap _instance;
		private static readonly object sync = new object();

		/// <summary>
		/// Uses double-checked locking, so the object is created only once even under concurrent
		/// first access; PerformInitLoadedOrCreated2 may later replace it with the host-created
		/// object.
		/// </summary>
		public static FenreRaSnap Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (sync)
					{
						if (_instance == null)
						{
							_instance = new FenreRaSnap();
						}
					}
				}
				return _instance;
			}
		}

		#endregion Singleton

		#region FenreRaPages

		public const string ProductCode = "OZ2SNP";
		public const string Desktop_icon = "FenreRaSnap_desktop.svg";

		public override string BrandName
		{
			get { return ""; }
		}

		public override string AppName
		{
			get { return "Snap"; }
		}

		public override string Slogen
		{
			get { return "Snap! — Build Your Own Blocks"; }
		}

		public override string Icon
		{
			get { return Desktop_icon; }
		}

		public OzGPC GetGPC()
		{
			return new OzGPC_SnapTrayIcon(this);
		}

		#endregion // FenreRaPages

		#region Powers

		protected override void CreatePowers()
		{
			base.CreatePowers();
		}

		#endregion //Powers

		#region Pages
		public const string PageName_Home = "Home";

		public const string PageName_Snap = "SnapMain";

		public const string PageName_Help = "Help";

		/// <summary>
		/// The root node must come first, because createAppPages adds its children to AppSitemap,
		/// which is only assigned in createRootNode.
		/// </summary>
		public override void CreatePages()
		{
			this.createRootNode();
			this.createAppPages();
			this.createDetailsPages();
			this.createHelpPage();
		}

		private void createRootNode()
		{
			// Only the Administrators group is added to the root node here; SnapMain grants system
			// users separately.
			AppSitemap = OzSiteMap.Instance.AddChild(this.AppName, OzVisibility.Visible, "");

			AppSitemap.Prefix = this.AppName;
			AppSitemap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupAdministrators);
			var titleBar = new OzGPC_SessionContainer<OzGPC_TitleBarWithX>();
			titleBar.InitParam = new object[] { this, };
			AppSitemap.SetTitle(titleBar);
		}

		private void createAppPages()
		{
			AppSitemap.AddChildType(PageName_Home, typeof(Page_Snap_Home), OzVisibility.Visible, "", OzSessionType.PerUser);
			var snap = AppSitemap.AddChildLayoutType(PageName_Snap, typeof(OzGPC_Snap), OzSessionType.PerUser);
			// The group is checked by ID first, so re-running page creation never adds it twice.
			if (!snap.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupSystemUsers.ID))
				snap.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
		}

		private void createDetailsPages()
		{
		}

		private void createHelpPage()
		{
		}

		#endregion // Pages

		#region Application

		/// <summary>
		/// Makes Instance return the object the host loaded or created, instead of one built
		/// lazily.
		/// </summary>
		protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
			_instance = this;
		}

		/// <summary>
		/// Test license function
		/// </summary>
		public bool IsTrial()
		{
			// Any state other than Activated, including unknown states, counts as trial.
			bool isRegistered = OzLicenseCodeManager.Instance.GetLicenseState(FenreRaSnap.ProductCode) == OzLicenseState.Activated;
			return (!isRegistered);
		}

		#endregion Application

		#region Message

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			// System messages are acknowledged without notifying subscribers.
			if (task.Message.IsSystemMessage())
				return OzProcResult.Processed;

			this.CallOnMessageReceived(task.Message);
			return OzProcResult.Success;
		}

		public event EventHandler<OzEventArgs<OzMessage>> OnMessageReceived;

		private void CallOnMessageReceived(OzMessage message)
		{
			this.OnMessageReceived.Raise(this, new OzEventArgs<OzMessage>(message),
				exception => OzLoggerAdvanced.LogException(LogSource, exception, "Error occured when raising message received event."));
		}

		public event EventHandler<OzEventArgs<OzMessage>> OnMessageSent;

		private void CallOnMessageSent(OzMessage message)
		{
			this.OnMessageSent.Raise(this, new OzEventArgs<OzMessage>(message),
				exception => OzLoggerAdvanced.LogException(LogSource, exception, "Error occured when raising message sent event."));
		}

		public string AppOut(string toConnection, string toAddress, string messageText)
		{
			// The app's own ID is passed as both of the first two arguments; the connection and
			// address come from the caller.
			var message = new OzMessage(this.ID, this.ID, toConnection, toAddress, messageText);
			// Handlers run before Msg.Out is called, so they see the message regardless of what
			// sending returns.
			CallOnMessageSent(message);
			return Msg.Out(message);
		}

		public string AppOut(OzMessage message)
		{
			CallOnMessageSent(message);
			return Msg.Out(message);
		}

		#endregion Message

		#region Multi-instance app

		public override bool IsMultiInstance()
		{
			return true;
		}

		public override string InstanceMatchPattern()
		{
			// Matches, for example, "/Snap/?a=Home" or "/Snap/?a=Home&File=File__abc", where the
			// File value runs up to the next '&'.
			return "\\/Snap\\/\\?a=Home(&File=File__[^&]*)?";
		}

		protected override OzApplicationInstance CreateApplicationInstance(OzHttpRequestParamsBasic r, OzApplicationInstanceType type = OzApplicationInstanceType.Default)
		{
			OzApplicationInstance instance = base.CreateApplicationInstance(r, type);
			// Without a base instance or URL, no instance is created.
			if (instance == null || string.IsNullOrEmpty(instance.URL))
				return null;

			// A request with no File parameter keeps the default instance name.
			if (!r.RequestParamList.TryGetValue("File", out var fileHandle))
				return instance;

			try
			{
				// The handle carries a Base64-encoded absolute path after its "File__" prefix.
				string path = CyneTraStrings.DecodeFromBase64String(fileHandle.TrimStart("File__".ToCharArray()));
				// The instance is renamed only when the decoded path names an existing file.
				// Decoding or file errors are swallowed, and the instance is still returned with
				// its default name.
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					instance.Name = System.IO.Path.GetFileName(path);
				}
			}
			catch
			{
			}

			return instance;
		}

		#endregion Multi-instance app
	}
}
