/*
 * Builds the two-factor sign-in page and switches its central content between a provider picker
 * and a single provider's code-entry view. The constructor first fills the page model: title,
 * logo, a user line with a cancel click, version and status. It then shows that provider's view
 * directly when exactly one provider is given, and the picker otherwise. The picker and each
 * provider view call back through OnProviderSelected and OnTryAnotherWay, so the user can move
 * between them; each switch replaces the content container's content and refreshes it. A later
 * failed login is shown on the provider view currently displayed, and a cancel click is raised
 * through OnLoginCanceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_TwoFactorForm_Model), "TwoFactorForm.html")]
    class OzGPC_TwoFactorForm : OzGPC_LoginForm_Base
    {
        /// <summary>
        /// Holds either the picker panel or one provider view. SetupModel assigns it as
        /// Model.Content, so changing its content changes the page without rebuilding the model.
        /// </summary>
        private readonly OzGPC_Container _contentContainer;
        private readonly OzAuthenticationResult _authResult;
        private readonly IReadOnlyList<OzTwoFactorProviderInfo> _providers;
        private OzTwoFactorChallenge? _currentChallenge;

        /// <summary>
        /// Client action value sent by the click script built in CreateLoginUser and matched in
        /// OnClientActionReceived.
        /// </summary>
        private const string ClientActionCancelLogin = "CancelLogin";

        /// <summary>
        /// Typed view of the base model; it is null when the base model is of another type, and the
        /// members below dereference it with the null-forgiving operator.
        /// </summary>
        private OzGPC_TwoFactorForm_Model? Model
        {
            get { return base.Model as OzGPC_TwoFactorForm_Model; }
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("TwoFactorForm.css"));
            return elements;
        }

        public override OzGPC StatusIndication
        {
            get
            {
                return Model!.StatusIndication!;
            }
            set
            {
                Model!.StatusIndication = value;
            }
        }

        /// <summary>
        /// _contentContainer must be created before SetupModel, because SetupModel stores it in the
        /// model. For example, providers [Email] go straight to the email view, while
        /// [Authenticator, Email] or an empty list show the picker.
        /// </summary>
        public OzGPC_TwoFactorForm(OzAuthenticationResult authResult, IReadOnlyList<OzTwoFactorProviderInfo> providers)
        {
            _contentContainer = new OzGPC_Container();
            _authResult = authResult;
            _providers = providers;
            SetupModel();

            if (providers.Count == 1)
            {
                ShowProviderItem(providers.First());
                return;
            }

            ShowPanel();
        }

        /// <summary>
        /// Acts only while a provider view is displayed; while the picker is showing, the message
        /// is not shown anywhere. The message goes to both info lines because either step of the
        /// view may be the visible one.
        /// </summary>
        public override void LoginFailed(OzAuthenticationResult authResult, OzHttpSession session)
        {
            if (_contentContainer?.Content is OzGPC_TwoFactorProviderItem_Base item)
            {
                item.ShowInputInfo(authResult.ErrorMessage);
                item.ShowCodeInfo(authResult.ErrorMessage);
            }
        }

        /// <summary>
        /// Builds a fresh panel on every call, so returning through "Try another way" replaces the
        /// previous provider view with a new picker.
        /// </summary>
        private void ShowPanel()
        {
            OzGPC_TwoFactorPanel panel = new OzGPC_TwoFactorPanel(_providers);
            panel.OnProviderSelected = ShowProviderItem;
            _contentContainer.Content = panel;
            _contentContainer.Refresh();
        }

        /// <summary>
        /// Maps the provider type to its view class. An unrecognised type returns without touching
        /// the container, so a single unknown provider passed to the constructor leaves the content
        /// empty.
        /// </summary>
        private void ShowProviderItem(OzTwoFactorProviderInfo provider)
        {
            OzGPC_TwoFactorProviderItem_Base item;
            switch (provider.ProviderType)
            {
                case OzTwoFactorProviderType.Authenticator:
                    item = new OzGPC_TwoFactorProviderItem_Authenticator(_authResult, provider);
                    break;
                case OzTwoFactorProviderType.Email:
                    item = new OzGPC_TwoFactorProviderItem_Email(_authResult, provider);
                    break;
                case OzTwoFactorProviderType.PhoneNumber:
                    item = new OzGPC_TwoFactorProviderItem_PhoneNumber(_authResult, provider);
                    break;
                default:
                    return;
            }

            // Lets the provider view send the user back to a new picker.
            item.OnTryAnotherWay = ShowPanel;
            _contentContainer.Content = item;
            _contentContainer.Refresh();
        }

        /// <summary>
        /// Checked once without the lock as a fast path and again under SYNC, so concurrent callers
        /// dispose the form only once.
        /// </summary>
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

                _contentContainer?.Dispose();
                _currentChallenge = null;
                base.Dispose();
            }
        }

        public Action? OnLoginCanceled { get; set; }

        /// <summary>
        /// The base handler runs for every action, including after a cancel.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out var ca) && ca == ClientActionCancelLogin)
            {
                OnLoginCanceled?.Invoke();
            }

            base.OnClientActionReceived(request);
        }

        /// <summary>
        /// Gathers each page part into the model. The logo URL is read once and reused for both the
        /// title image and the large logo.
        /// </summary>
        private void SetupModel()
        {
            string logoUrl = OzGPC_Login.GetLogoUrl();

            Model!.Title = createTitle(logoUrl);
            Model.Logo = createLogo(logoUrl);
            Model.LoginUser = CreateLoginUser();
            Model.DisplayURL = createDisplayUrl();
            Model.Version = getVersionHtml();
            Model.ReadMore = OzGPC_Login.CreateReadMoreLine();
            Model.StatusIndication = StatusIndication;
            Model.Content = _contentContainer;
        }

        /// <summary>
        /// Builds the line naming the account being verified. For example, Username "admin" and
        /// Domain "local" give "admin@local", which is HTML-encoded before being inserted as raw
        /// markup. Clicking the inner row sends CancelLogin to this form.
        /// </summary>
        private OzGPC CreateLoginUser()
        {
            OzAuthenticationRequest request = _authResult.Request!;
            string username = request.Username + "@" + request.Domain;

            OzGPC_List title = new OzGPC_List();
            title.Orientation = OzListItemType.Horizontal;
            title.Class = "tff-loginuser-cancelbtn";
            // The click script slot is initialised before its function is assigned.
            title.JS.InitScript(OzScriptType.OnClick, null);
            title.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionCancelLogin}');");
            title.Add(new OzGPC_HtmlRaw("<span>" + WebUtility.HtmlEncode(username) + "</span>"));

            OzGPC_List result = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tff-loginuser",
            };
            result.Add(new OzGPC_HtmlRaw("<span>To protect your account, Ozeki just needs to confirm it's really you signing in.</span>"));
            result.Add(title);

            return result;
        }

        /// <summary>
        /// Stacks a small logo above a vertical group of the brand label (red) and the product
        /// label, with 15px between items at both levels.
        /// </summary>
        private OzGPC createTitle(string logoUrl)
        {
            OzGPC_Image image = new OzGPC_Image(logoUrl);
            image.AddClass("savedusers-logo-mini");

            OzGPC_Label brandLabel = new OzGPC_Label(Labeling.BrandNameLabeled);
            brandLabel.AddClass("savedusers-titlelbl");
            brandLabel.Color = OzColor.Red;

            OzGPC_Label productLabel = new OzGPC_Label(Labeling.ProductNameLabeled);
            productLabel.AddClass("savedusers-titlelbl");

            OzGPC_List textGroup = new OzGPC_List();
            textGroup.Orientation = OzListItemType.Vertical;
            textGroup.ItemDistance = "15px";
            textGroup.Add(brandLabel);
            textGroup.Add(productLabel);

            OzGPC_List result = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "15px",
            };
            result.Add(image);
            result.Add(textGroup);

            return result;
        }

        /// <summary>
        /// Caps the logo at 150px in each direction; CSSUpdate applies the box settings to the
        /// control.
        /// </summary>
        private OzGPC createLogo(string logoUrl)
        {
            OzGPC result = new OzGPC_Image(logoUrl);
            result.CSS.Box.MaxWidth = "150px";
            result.CSS.Box.MaxHeight = "150px";

            result.CSSUpdate();
            return result;
        }

        /// <summary>
        /// Returns an empty control, so no display URL is rendered.
        /// </summary>
        private OzGPC createDisplayUrl()
        {
            return new OzGPC_Null();
        }

        /// <summary>
        /// When MasterVersion is null, the text is just "Version: ".
        /// </summary>
        private string getVersionHtml()
        {
            return "Version: " + OzFeatureMyComputer.MasterVersion?.ToString();
        }
    }

    /// <summary>
    /// Holds the page parts that the attribute on the form binds to TwoFactorForm.html.
    /// </summary>
    public class OzGPC_TwoFactorForm_Model : OzGPC_Model
    {
        public OzGPC? Title { get; set; }
        public OzGPC? Logo { get; set; }
        public OzGPC? LoginUser { get; set; }
        public OzGPC? Content { get; set; }
        public OzGPC? DisplayURL { get; set; }
        public string? Version { get; set; }
        public OzGPC? ReadMore { get; set; }
        public OzGPC? StatusIndication { get; set; }

        /// <summary>
        /// Visits each part in a fixed order and stops at the first visit that returns true; only
        /// when none do are the base children visited.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Title, function)) return true;
            if (IndexChildren(Logo, function)) return true;
            if (IndexChildren(LoginUser, function)) return true;
            if (IndexChildren(Content, function)) return true;
            if (IndexChildren(DisplayURL, function)) return true;
            if (IndexChildren(ReadMore, function)) return true;
            if (IndexChildren(StatusIndication, function)) return true;
            return base.IndexChildren(function);
        }

        /// <summary>
        /// Disposes each part and clears its reference before base disposal.
        /// </summary>
        public override void Dispose()
        {
            Title?.Dispose(); Title = null;
            Logo?.Dispose(); Logo = null;
            LoginUser?.Dispose(); LoginUser = null;
            Content?.Dispose(); Content = null;
            DisplayURL?.Dispose(); DisplayURL = null;
            ReadMore?.Dispose(); ReadMore = null;
            StatusIndication?.Dispose(); StatusIndication = null;

            base.Dispose();
        }
    }
}
