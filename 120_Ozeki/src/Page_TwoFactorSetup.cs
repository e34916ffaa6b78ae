/*
 * Centred container, at most 768px wide, that picks which two-factor page to show from the "page"
 * URL parameter. It also defines the page values that the provider rows use for navigation.
 */
using System;

namespace Ozeki
{
    internal class Page_TwoFactorSetup : OzGPC_Container
    {
        public Page_TwoFactorSetup()
        {
            CSS.Box.Margin = "0 auto";
            CSS.Box.MaxWidth = "768px";
            CSS.Box.Display = BoxDisplay.Block;
            CSS.Box.Width = "100%";
            CSSUpdate();
        }

        /// <summary>
        /// On each request the previous content is disposed and replaced. Matching ignores case, so
        /// "?page=Email" opens the email page. A missing, "setup" or unrecognised value falls back
        /// to the provider overview.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            base.IndexB(r);

            Content?.Dispose();

            if (!r.RequestParamList.TryGetValue(UrlParamKeyPage, out var pageName))
            {
                Content = new Page_TwoFactorProviderSetup();
                return;
            }

            if (string.Equals(pageName, UrlParamValuePageSetup, StringComparison.OrdinalIgnoreCase))
            {                
                Content = new Page_TwoFactorProviderSetup();
                return;
            }

            if (string.Equals(pageName, UrlParamValuePageAuthenticator, StringComparison.OrdinalIgnoreCase))
            {
                Content = new Page_TwoFactorProviderSetup_Authenticator();
                return;
            }

            if (string.Equals(pageName, UrlParamValuePagePhoneNumber, StringComparison.OrdinalIgnoreCase))
            {
                Content = new Page_TwoFactorProviderSetup_PhoneNumber();
                return;
            }

            if (string.Equals(pageName, UrlParamValuePageEmail, StringComparison.OrdinalIgnoreCase))
            {
                Content = new Page_TwoFactorProviderSetup_Email();
                return;
            }

            Content = new Page_TwoFactorProviderSetup();
        }

        /// <summary>
        /// Shared with Page_TwoFactorProviderSetup, whose provider rows pass these values to
        /// tfpsNavigatePage.
        /// </summary>
        public const string UrlParamKeyPage = "page";
        public const string UrlParamValuePageSetup = "setup";
        public const string UrlParamValuePageAuthenticator = "authenticator";
        public const string UrlParamValuePagePhoneNumber = "phonenumber";
        public const string UrlParamValuePageEmail = "email";
    }
}
