/*
 * Shows a chat account's status LED and name next to Login and Logout buttons, and keeps the
 * buttons' enabled state in step with the account. The constructor builds the label and buttons
 * from the current connection state, then subscribes to the account's login, logout and
 * connection-state events. A click disables both buttons and calls Login or Logout, and the
 * account's later event re-enables the button that fits the new state. Dispose detaches the
 * account events and the click handlers. With no account, only a "not configured" label appears
 * and no events are subscribed.
 */
using System;

using Ozeki.Web;

namespace Ozeki
{
	public class OzGPC_AccountControl : OzGPC_List
	{
		private OzChatAccount _account;

		private OzGPC_Button _loginButton;
		private OzGPC_Button _logoutButton;


		public OzGPC_AccountControl(OzChatAccount account)
		{
			setup();

			// _account must be set before the two create calls below, since both branch on it.
			_account = account;

			this.Add(createAccountLabel());
			this.Add(createLoginButtons());

			subscribeEvents();
		}

		private void setup()
		{
			this.Orientation = OzListItemType.HorizontalRight;
			this.ItemDistance = "3px";

			this.CSS.Box.MarginTop = "-25px";
			this.CSS.Box.MarginRight = "5px";

			this.CSSUpdate();
		}

		private OzGPC createAccountLabel()
		{
			OzGPC_List content = new OzGPC_List();
			content.Orientation = OzListItemType.Horizontal;
			content.ItemDistance = "5px";

			if (null == _account) {
				content.Add(new OzGPC_Label("Account not configured"));
				return content;
			}

			OzGPC_FriendStatusIndicationLed led = new OzGPC_FriendStatusIndicationLed(_account.ToFriend());
			led.CSS.Box.MarginTop = "10px";
			led.CSSUpdate();

			content.Add(led);
			content.Add(new OzGPC_FriendLabel(_account.ToFriend()));

			return content;
		}

		private OzGPC createLoginButtons()
		{
			OzGPC_List content = new OzGPC_List();
			content.Orientation = OzListItemType.Horizontal;
			content.ItemDistance = "5px";

			if (null == _account) {
				// Without an account no buttons are created, so _loginButton and _logoutButton
				// stay null; the dispose helpers check for that.
				return new OzGPC_Null();
			}

			content.Add(createLoginButton());
			content.Add(createLogoutButton());

			return content;
		}

		private OzGPC createLoginButton()
		{
			_loginButton = new OzGPC_Button("Login");
			_loginButton.Class = "OzGreenControlButton OzControlButton";
			_loginButton.JS.OnClick += Login_OnClick;

			// Login starts disabled when the account is already connected, and Logout uses the
			// opposite test, so exactly one button is enabled at start.
			if (OzConnectionState.Connected == _account.ConnectionState) {
				disableButton(_loginButton);
			}

			return _loginButton;
		}

		private OzGPC createLogoutButton()
		{
			_logoutButton = new OzGPC_Button("Logout");
			_logoutButton.Class = "OzRedControlButton OzControlButton";
			_logoutButton.JS.OnClick += Logout_OnClick;

			if (OzConnectionState.Connected != _account.ConnectionState) {
				disableButton(_logoutButton);
			}

			return _logoutButton;
		}

		/// <summary>
		/// Both buttons stay disabled while the request runs; one of the account event handlers
		/// below re-enables the right button when the outcome arrives.
		/// </summary>
		private void Login_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			disableButton(_loginButton);
			disableButton(_logoutButton);
			_account.Login();
		}

		private void Logout_OnClick(object sender, OzAjaxUpdateArgs e)
		{
			disableButton(_loginButton);
			disableButton(_logoutButton);
			_account.Logout();
		}

		private void disableButton(OzGPC_Button button)
		{
			button.Enabled = false;
			button.Refresh();
		}

		private void enableButton(OzGPC_Button button)
		{
			button.Enabled = true;
			button.Refresh();
		}

		#region Event handling

		private void subscribeEvents()
		{
			if (null == _account)
				return;

			_account.OnLoginSuccessful += _account_OnLoginSuccessful;
			_account.OnLoginFailed += _account_OnLoginFailed;
			_account.OnLogout += _account_OnLogout;

			_account.OnConnectionStateChanged += _account_OnConnectionStateChanged;
		}

		private void unsubscribeEvents()
		{
			if (null == _account)
				return;

			_account.OnLoginSuccessful -= _account_OnLoginSuccessful;
			_account.OnLoginFailed -= _account_OnLoginFailed;
			_account.OnLogout -= _account_OnLogout;

			_account.OnConnectionStateChanged -= _account_OnConnectionStateChanged;
		}

		private void _account_OnLoginFailed(object sender, OzEventArgs<string> e)
		{
			enableButton(_loginButton);
			disableButton(_logoutButton);
		}

		private void _account_OnLogout(object sender, EventArgs e)
		{
			enableButton(_loginButton);
			disableButton(_logoutButton);
		}

		private void _account_OnLoginSuccessful(object sender, EventArgs e)
		{
			enableButton(_logoutButton);
			disableButton(_loginButton);
		}

		/// <summary>
		/// Reads the state from the event's connection handler: Connected enables only Logout, and
		/// any other state enables only Login.
		/// </summary>
		private void _account_OnConnectionStateChanged(object sender, OzConnEventArgs e)
		{
			if (OzConnectionState.Connected == e.ConnHandler.ConnectionState) {
				enableButton(_logoutButton);
				disableButton(_loginButton);
				return;
			}
			enableButton(_loginButton);
			disableButton(_logoutButton);
		}


		#endregion

		/// <summary>
		/// Account events are detached first so no handler touches the buttons as they are
		/// released, then the click handlers, then the base list.
		/// </summary>
		public override void Dispose()
		{
			unsubscribeEvents();
			disposeLoginButton();
			disposeLogoutButton();
			base.Dispose();
		}

		private void disposeLoginButton()
		{
			if (null == _loginButton) return;
			if (null == _loginButton.JS) return;
			_loginButton.JS.OnClick -= Login_OnClick;
		}

		private void disposeLogoutButton()
		{
			if (null == _logoutButton) return;
			if (null == _logoutButton.JS) return;
			_logoutButton.JS.OnClick -= Logout_OnClick;
		}
	}
}
