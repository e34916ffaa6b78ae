/*
 * Page that hosts a user's desktop inside a full-size flex container and builds it on the first
 * IndexB request. SetupDesktop sends sessions with no user ID or no open connection back to login.
 * Otherwise it adds the user's desktop record to the manager if it is missing and installs apps on
 * that desktop. Dispose clears the created flag and releases the desktop and the container under a
 * lock.
 */
namespace Ozeki
{
	public class Page_Desktop : OzGPC_List
	{
		private OzGPC_Desktop _desktop;

		private OzGPC_Container _desktopContainer;

		/// <summary>
		/// Set before setup starts, so repeated calls return true at once. Each failure path resets
		/// it so a later request tries again.
		/// </summary>
		private bool _isCreatedDesktop;

		public Page_Desktop()
		{
			base.ItemDistance = "0";
			base.IsResponsive = true;
			base.Class = string.Empty;
			base.CSS.Box.Width = "100%";
			base.CSS.Box.Display = BoxDisplay.Flex;
			base.CSS.Box.Flex = "1";
			base.CSSUpdate();
			_desktopContainer = new OzGPC_Container();
			_desktopContainer.CSS.Box.Width = "100%";
			_desktopContainer.CSS.Box.Height = "100%";
			_desktopContainer.CSS.Box.Flex = "1";
			_desktopContainer.CSSUpdate();
			base.Add(_desktopContainer, "100%", "100%");
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			SetupDesktop(r.Session);
		}

		private void disposeDesktop()
		{
			if (!(_desktop == null))
			{
				_desktop.Dispose();
				_desktop = null;
			}
		}

		private void disposeDesktopContainer()
		{
			if (!(_desktopContainer == null))
			{
				_desktopContainer.Dispose();
				_desktopContainer = null;
			}
		}

		public override void Dispose()
		{
			if (!base.IsDisposed)
			{
				lock (SYNC)
				{
					// Checked again inside the lock so that when two Dispose calls race, only one
					// of them releases the parts.
					if (base.IsDisposed)
					{
						return;
					}
					_isCreatedDesktop = false;
					disposeDesktop();
					disposeDesktopContainer();
					base.Dispose();
				}
			}
		}

		public void ResetDesktop()
		{
			if (!(_desktop == null))
			{
				_desktop.Reset();
			}
		}

		public bool SetupDesktop(OzHttpSession session)
		{
			// After Dispose the container is null, so setup reports failure instead of building a
			// desktop.
			if (_desktopContainer == null)
			{
				return false;
			}
			if (_isCreatedDesktop)
			{
				return true;
			}
			_isCreatedDesktop = true;
			string userID = session.UserID;
			if (string.IsNullOrEmpty(session.UserID))
			{
				_isCreatedDesktop = false;
				session.Reset();
				session.NavigateTo("/?a=Login" + CyneTraStrings.NoCacheRandomString());
				return false;
			}
			OzC connection = OzConnectionManager.Instance[userID];
			if (connection == null)
			{
				_isCreatedDesktop = false;
				session.Reset();
				session.NavigateTo("/?a=Login" + CyneTraStrings.NoCacheRandomString());
				return false;
			}
			bool desktopExisted = true;
			if (OzDesktopManager.Instance[userID] == null)
			{
				desktopExisted = false;
				OzDesktop newDesktop = new OzDesktop(userID);
				OzDesktopManager.Instance.Add(newDesktop);
			}
			_desktop = new OzGPC_Desktop(userID);
			// desktopExisted tells the installer whether the desktop record was created just now.
			OzAppMan_Installed.Instance.InstallAppsOnUserDesktop(connection, desktopExisted);
			_desktopContainer.Content = _desktop;
			return true;
		}
	}
}
