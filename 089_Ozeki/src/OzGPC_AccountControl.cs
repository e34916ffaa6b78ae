/*
 * Shows an account's state as a coloured LED and its name beside Login and Logout buttons, and
 * keeps them in step with the account's events. Clicking either button disables both and calls the
 * account. The display changes only when the account raises OnLoginSuccessful or OnConnected
 * (green, Logout enabled) or OnLoginFailed, OnLogout or OnDisconnected (red, Login enabled). With
 * a null account it shows a notice and subscribes to nothing. Dispose detaches the account and
 * button handlers before the base disposal.
 */
using System;
using System.IO.Compression;

namespace Ozeki;

public class OzGPC_AccountControl : OzGPC_List
{
    private IOzAccount? _account;

    /// <summary>
    /// Assigned only when an account is present; the handlers that recolour it are subscribed only
    /// then too, so they never meet a null icon.
    /// </summary>
    private OzGPC_Led icon;

    private OzGPC_Button? _loginButton;
    private OzGPC_Button? _logoutButton;

    public OzGPC_AccountControl(IOzAccount account)
    {
        this.setup();

        // Must be set before the label and buttons are built, since both read it; events are
        // subscribed last, once the buttons their handlers use exist.
        this._account = account;

        this.Add(this.createAccountLabel());
        this.Add(this.createLoginButtons());

        this.subscribeEvents();
    }

    private void setup()
    {
        this.Orientation = OzListItemType.Horizontal;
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

        if (this._account == null)
        {
            content.Add(new OzGPC_Label("Account not configured"));
            return content;
        }

        this.icon = new OzGPC_Led();
        this.icon.CSS.Box.MarginTop = "35px";
        this.icon.CSSUpdate();

        // Initial colour reflects the login state at construction: green when logged in, red
        // otherwise.
        if (this._account.IsLoggedIn() == true)
        {
            this.icon.Color = OzColor.Green;
        }
        else
        {
            this.icon.Color = OzColor.Red;
        }

        content.Add(this.icon);

        OzGPC_Label label = new OzGPC_Label(this._account.Name);
          
        label.CSS.Box.MarginTop = "30px";
        label.CSS.Text.FontWeight = OzFontWeight.Bold;
        label.CSS.Text.FontSize = "16px;";
        label.CSSUpdate();

        content.Add(label);

        return content;
    }

    private OzGPC createLoginButtons()
    {
        OzGPC_List content = new OzGPC_List();

        content.Orientation = OzListItemType.Horizontal;
        content.ItemDistance = "5px";

        if (this._account == null)
        {
            // Without an account the prepared list is dropped and an OzGPC_Null takes the buttons'
            // place.
            return new OzGPC_Null();
        }

        content.Add(this.createLoginButton());
        content.Add(this.createLogoutButton());

        return content;
    }

    private OzGPC createLoginButton()
    {
        this._loginButton = new OzGPC_Button("Login");
        this._loginButton.Class = "OzGreenControlButton OzControlButton";
        this._loginButton.JS.OnClick += this.Login_OnClick;

        // Login starts disabled when already logged in; createLogoutButton mirrors this for
        // Logout.
        if (this._account!.IsLoggedIn() == true)
        {
            this.disableButton(this._loginButton);
        }

        return this._loginButton;
    }

    private OzGPC createLogoutButton()
    {
        this._logoutButton = new OzGPC_Button("Logout");
        this._logoutButton.Class = "OzRedControlButton OzControlButton";
        this._logoutButton.JS.OnClick += this.Logout_OnClick;

        if (this._account!.IsLoggedIn() == false)
        {
            this.disableButton(this._logoutButton);
        }

        return this._logoutButton;
    }

    private void Login_OnClick(object? sender, OzAjaxUpdateArgs e)
    {
        // Both buttons stay disabled until an account event calls GoLoggedIn or GoLoggedOut to
        // re-enable the right one.
        this.disableButton(this._loginButton!);
        this.disableButton(this._logoutButton!);

        this._account!.Login();
    }

    private void Logout_OnClick(object? sender, OzAjaxUpdateArgs e)
    {
        this.disableButton(this._loginButton!);
        this.disableButton(this._logoutButton!);

        this._account!.Logout();

        // Logout also refreshes the whole control; Login leaves that to the event handlers.
        this.Refresh();
    }

    private void disableButton(OzGPC_Button button)
    {
        // Refreshes just the button after changing its state.
        button.Enabled = false;
        button.Refresh();
    }

    private void enableButton(OzGPC_Button button)
    {
        button.Enabled = true;
        button.Refresh();
    }

    private void subscribeEvents()
    {
        if (this._account == null)
        {
            return;
        }

        this._account.OnLoginSuccessful += this._account_OnLoginSuccessful;
        this._account.OnLoginFailed += this._account_OnLoginFailed;
        this._account.OnLogout += this._account_OnLogout;

        // Connection events are hooked only for accounts that also implement
        // IOzConnectionManagement; unsubscribeEvents tests the same way so the pairs match.
        if (this._account is IOzConnectionManagement)
        {
            ((IOzConnectionManagement)this._account).OnConnected += this._account_OnConnected;
            ((IOzConnectionManagement)this._account).OnDisconnected += this._account_OnDisconnected;
        }
    }

    private void unsubscribeEvents()
    {
        if (this._account == null)
        {
            return;
        }

        this._account.OnLoginSuccessful -= this._account_OnLoginSuccessful;
        this._account.OnLoginFailed -= this._account_OnLoginFailed;
        this._account.OnLogout -= this._account_OnLogout;

        if (this._account is IOzConnectionManagement)
        {
            ((IOzConnectionManagement)this._account).OnConnected -= this._account_OnConnected;
            ((IOzConnectionManagement)this._account).OnDisconnected -= this._account_OnDisconnected;
        }
    }

    private void GoLoggedIn()
    {
        // Green LED, Logout enabled, Login disabled, then a refresh of the whole control;
        // GoLoggedOut is the mirror image.
        this.icon.Color = OzColor.Green;

        this.enableButton(this._logoutButton!);
        this.disableButton(this._loginButton!);

        this.Refresh();
    }

    private void GoLoggedOut()
    {
        this.icon.Color = OzColor.Red;

        this.enableButton(this._loginButton!);
        this.disableButton(this._logoutButton!);

        this.Refresh();
    }

    private void _account_OnLoginSuccessful(object? sender, EventArgs e)
    {
        this.GoLoggedIn();
    }

    private void _account_OnLoginFailed(object? sender, OzEventArgs<string> e)
    {
         this.GoLoggedOut();
    }

    private void _account_OnLogout(object? sender, EventArgs e)
    {
         this.GoLoggedOut();
    }

    private void _account_OnDisconnected(object? sender, OzConnEventArgs e)
    {
         this.GoLoggedOut();
    }

    private void _account_OnConnected(object? sender, OzConnEventArgs e)
    {
        this.GoLoggedIn();
    }
    
    public override void Dispose()
    {
        // Handlers are removed before base disposal so the account and buttons no longer call into
        // this control.
        this.unsubscribeEvents();

        this.disposeLoginButton();
        this.disposeLogoutButton();

        base.Dispose();
    }

    private void disposeLoginButton()
    {
        if (this._loginButton == null)
        {
            return;
        }

        if (this._loginButton.JS == null)
        {
            return;
        }

        // Only the click handler is detached here.
        this._loginButton.JS.OnClick -= this.Login_OnClick;
    }

    private void disposeLogoutButton()
    {
        if (this._logoutButton == null)
        {
            return;
        }

        if (this._logoutButton.JS == null)
        {
            return;
        }

        this._logoutButton.JS.OnClick -= this.Logout_OnClick;
    }
}
