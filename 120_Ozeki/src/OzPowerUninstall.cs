/*
 * Adds an uninstall button to a connection's detail page for admin users and removes the
 * connection once the user confirms. GetTabs builds the tab only when the session's user is an
 * admin. A button press goes to Tab_OnButtonClick, which first opens a yes/no box. The Yes choice
 * sends a second request carrying confirmed=true, and that request removes connection C and sends
 * the browser to the home page.
 */
namespace Ozeki;

using System.Runtime.Serialization;

[OzA_NiceTypeName("Uninstall")]
[OzA_Icon("OzIcon_tech_support/003-smartphone-5.svg")]
[OzA_Description("Adds an uninstall button to the details page of the connection.")]
[DataContract(Name = "OzPowerUninstall", Namespace = "Ozeki")]
public class OzPowerUninstall : OzPowerOfC {
    public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r) {
        var tabs = new List<OzProvidedTabPage>();
        if (OzFeatureAuthentication.Instance.IsAdmin(r.Session.UserID)) {
            createTab(tabs);
        }
        return tabs;
    }

    public void createTab(List<OzProvidedTabPage> tabs) {
        var nullGPC = new OzGPC_Null();
        // The tab has no content and its tab header is hidden, so only the red button shows;
        // RaiseButtonEvent sends the press to OnButtonClick.
        var ozProvidedTabPage = new OzProvidedTabPage("Uninstall", nullGPC, "OzIcon_Essentials/dislike-1.svg", OzVisibility.VisibleOnCondition, "OzRedControlButton OzControlButton", false) {
            RaiseButtonEvent = true,
            Order = 1000,
            TabVisible = OzVisibility.Hidden
        };
        ozProvidedTabPage.OnButtonClick += Tab_OnButtonClick;
        tabs.Add(ozProvidedTabPage);
    }

    void Tab_OnButtonClick(object? sender, OzAjaxUpdateArgs e) {
        if (e.RequestParameters.TryGetValue("confirmed", out string? confirmed) && confirmed == "true") {
            removeConnectionAndNavigateToHome(e.Response);
        } else if (e.RequestParameters.TryGetValue("id", out string? id)) {
            // The Yes script posts back to this same handler with confirmed=true, so the first
            // click only asks and the second request performs the removal.
            e.Response.ExecuteInCurrentResponse(OzGPC_MessageBox.GetScriptOpenMessageBox_YesNo(
                "Are you sure?",
                "Are you sure you want to uninstall this connection?",
                $"clientAction('{id}', 'ca=OnClick&confirmed=true');",
                "",
                "Main"
            ));
        } else {
            // A request with neither confirmed=true nor an id removes the connection at once,
            // without asking.
            removeConnectionAndNavigateToHome(e.Response);
        }
    }


    void removeConnectionAndNavigateToHome(OzHttpResp resp) {
        OzConnectionManager.Instance.Remove(C);
        resp.NavigateTo("?a=Home");
    }
}
