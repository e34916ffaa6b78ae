/*
 * Builds the installer's tab control with five tabs in this order: installer event log, download
 * queue, install queue, install-ready queue and uninstall queue. Each queue tab is the admin grid
 * of the matching singleton manager, extended with one action control. The Check, Install and
 * Uninstall buttons are kept in fields so Dispose can detach their click handlers and dispose
 * them; the download queue's restart control is not kept. Check starts the install-ready manager,
 * Install runs InstallOthers on the install manager and Uninstall runs UninstallOthers on the
 * uninstall manager.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
    public class OzGPC_StoreEventTabs : OzGPC_TabControl
    {
        /// <summary>
        /// The attributes silence an unused-field warning; these fields are read by the dispose
        /// helpers.
        /// </summary>
        [SuppressMessage("ReSharper", "NotAccessedField.Local", Justification = "Used")]
        private OzGPC_Button _buttonCheck;

		[SuppressMessage("ReSharper", "NotAccessedField.Local", Justification = "Used")]
		private OzGPC_Button _buttonUninstall;

		[SuppressMessage("ReSharper", "NotAccessedField.Local", Justification = "Used")]
		private OzGPC_Button _buttonInstall;

		private void createTabDownloadQueue()
		{
			OzGPC_List head = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "Download queue");

			// The manager supplies the grid; this tab only adds a restart control to its action
			// bar.
			var content = OzDownloadManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzDownloadItem>;

			content.ActionsButtons.Add(new OzGPC_DownloadRestart());

			AddTab(head, content);
		}

		/// <summary>
		/// The button is stored in _buttonCheck before the grid is returned, so disposeButtonCheck
		/// can later find and release it.
		/// </summary>
		private OzGPC createInstallReadyQueueGrid()
        {
            var grid = OzInstallReadyManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzInstallRequestItem>;

            _buttonCheck = new OzGPC_Button("Check");
            _buttonCheck.JS.OnClick += buttonCheck_OnClick;

            grid.ActionsButtons.Add(_buttonCheck);

            return grid;
        }

        private void buttonCheck_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzLogger.Log(OzAppStore.Instance.LogSource, LogLevel.Debug, "Check button clicked in advanced.");

            // Start runs on every click; the log line only records that the click happened.
            OzInstallReadyManager.Instance.Start();
        }

        private void disposeButtonCheck()
        {
            if (_buttonCheck != null)
            {
                if (_buttonCheck.JS != null)
                {
                    _buttonCheck.JS.OnClick -= buttonCheck_OnClick;
                }

                _buttonCheck.Dispose();
            }
        }

        /// <summary>
        /// The base control gets full-page top tabs in client-side store mode; all tabs are built
        /// once, here in the constructor.
        /// </summary>
        public OzGPC_StoreEventTabs() : base(TabPosition.Top, TabControlStyle.Fullpage, OzContentStoreMode.ClientSide)
        {
            createTabs();
        }

        private void createTabs()
        {
            createTabPageEvents();
	        createTabDownloadQueue();

			OzGPC_List head2 = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "Install queue");
			AddTab(head2, createInstallQueueGrid());

			OzGPC_List head3 = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "Install Ready queue");
			AddTab(head3, createInstallReadyQueueGrid());

			OzGPC_List head4 = OzGPC_Image.CreateIconWithName("User_top_menu.svg", "Uninstall queue");
			AddTab(head4, createInstallPartGrid());
		}

		private void createTabPageEvents()
		{
			OzGPC_List head = OzGPC_Image.CreateIconWithName("sysevents_top_menu.svg", "Events");
			Page_Events content = new Page_Events(OzFeatureInstaller.Instance.LogSource);

			AddTab(head, content);
		}

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                // Each helper detaches the click handler when JS is present and then disposes its
                // button, all before the base control is disposed.
                disposeButtonInstall();
                disposeButtonCheck();
                disposeButtonUninstall();
				
                base.Dispose();
            }
        }

        private OzGPC createInstallPartGrid()
        {
            var grid = OzUninstallManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzProductSoftware>;

            _buttonUninstall = new OzGPC_Button("Uninstall");
            _buttonUninstall.JS.OnClick += buttonUninstall_OnClick;

            grid.ActionsButtons.Add(_buttonUninstall);

            return grid;
        }

        private void buttonUninstall_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // UninstallOthers is called directly inside the click handler, with no background job
            // around it.
            OzUninstallManager.Instance.UninstallOthers();
        }

        private void disposeButtonUninstall()
        {
            if (_buttonUninstall != null)
            {
                if (_buttonUninstall.JS != null)
                {
                    _buttonUninstall.JS.OnClick -= buttonUninstall_OnClick;
                }

                _buttonUninstall.Dispose();
            }
        }

        private OzGPC createInstallQueueGrid()
        {
            var grid = OzInstallManager.Instance.Admin(OzAdminType.Grid) as OzGPC_Grid<OzInstallQueueItem>;

            _buttonInstall = new OzGPC_Button("Install");
            _buttonInstall.JS.OnClick += buttonInstall_OnClick;

            grid.ActionsButtons.Add(_buttonInstall);

            return grid;
        }

        private void buttonInstall_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzLogger.Log(OzAppStore.Instance.LogSource, LogLevel.Debug, "Install button clicked in advanced");

            OzInstallManager.Instance.InstallOthers();
        }

        private void disposeButtonInstall()
        {
            if (_buttonInstall != null)
            {
                if (_buttonInstall.JS != null)
                {
                    _buttonInstall.JS.OnClick -= buttonInstall_OnClick;
                }

                _buttonInstall.Dispose();
            }
        }
    }
}
