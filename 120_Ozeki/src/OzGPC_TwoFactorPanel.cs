/*
 * Shows the provider picker: a title and one clickable tile per provider. Each tile's click sends
 * SelectProvider together with the provider type's enum name. OnClientActionReceived parses that
 * name back into the enum and looks up the matching provider in the list given to the constructor.
 * It then passes that provider to OnProviderSelected, which the form uses to show the provider's
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_TwoFactorPanel : OzGPC_List
    {
        /// <summary>
        /// Action value and parameter name that form the tile click query, matched again in
        /// OnClientActionReceived.
        /// </summary>
        private const string ClientActionSelectProvider = "SelectProvider";
        private const string ClientActionParamProvider = "provider";

        /// <summary>
        /// Kept so the type that comes back from the client can be resolved to the provider object.
        /// </summary>
        private readonly IReadOnlyList<OzTwoFactorProviderInfo> _providers;

        public Action<OzTwoFactorProviderInfo>? OnProviderSelected { get; set; }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("TwoFactorPanel.css"));
            return elements;
        }

        public OzGPC_TwoFactorPanel(IReadOnlyList<OzTwoFactorProviderInfo> providers)
        {
            _providers = providers;
            Orientation = OzListItemType.Horizontal;
            Class = "tfp-wrapper";

            OzGPC_HtmlRaw title = new OzGPC_HtmlRaw("<span class=\"tfp-title\">Choose a sign-in method:</span>");
            Add(title);

            OzGPC_List providerList = new OzGPC_List();
            providerList.Orientation = OzListItemType.Horizontal;
            providerList.Class = "tfp-provider-list";

            foreach (OzTwoFactorProviderInfo provider in providers)
            {
                OzGPC item = CreateProviderItem(provider);
                item.JS.InitScript(OzScriptType.OnClick, null);
                // For an email provider this sends "ca=SelectProvider&provider=Email", because
                // interpolating the enum writes its name.
                item.JS.Script.OnClick.Function = new OzJSFunction($"clientAction('{ID}', 'ca={ClientActionSelectProvider}&{ClientActionParamProvider}={provider.ProviderType}');");
                providerList.Add(item);
            }

            Add(providerList);
        }

        /// <summary>
        /// Picks an icon and a caption from the provider type. Any other type gets a question-mark
        /// icon and "Unknown method".
        /// </summary>
        private OzGPC CreateProviderItem(OzTwoFactorProviderInfo provider)
        {
            string icon;
            switch (provider.ProviderType)
            {
                case OzTwoFactorProviderType.Authenticator:
                    icon = "oz-barcode-icon.svg";
                    break;
                case OzTwoFactorProviderType.PhoneNumber:
                    icon = "OzContactDetail_PhoneNumber.svg";
                    break;
                case OzTwoFactorProviderType.Email:
                    icon = "OzEmailClient.svg";
                    break;
                default:
                    icon = "OzQuestion_TypeIcon.svg";
                    break;
            }

            string text;
            switch (provider.ProviderType)
            {
                case OzTwoFactorProviderType.Authenticator:
                    text = "Authenticator";
                    break;
                case OzTwoFactorProviderType.PhoneNumber:
                    text = "Phone number (SMS)";
                    break;
                case OzTwoFactorProviderType.Email:
                    text = "Email";
                    break;
                default:
                    text = "Unknown method";
                    break;
            }

            OzGPC_List result = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                Class = "tfp-provider-item"
            };

            result.Add(new OzGPC_Image(icon, "", "width: 5rem; height: 5rem;"));
            result.Add(new OzGPC_HtmlRaw("<span>" + text + "</span>"));

            return result;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.TryGetParam("ca", out var ca) && ca == ClientActionSelectProvider)
            {
                // Enum.TryParse also accepts numeric strings, so "provider=1" is resolved by the
                // enum's value.
                if (request.TryGetParam(ClientActionParamProvider, out var providerStr) &&
                    Enum.TryParse<OzTwoFactorProviderType>(providerStr, out var providerType))
                {
                    // When two providers share a type, only the first can ever be selected. A type
                    // not present in the list is ignored silently.
                    OzTwoFactorProviderInfo? provider = _providers.FirstOrDefault(o => o.ProviderType == providerType);
                    if (provider != null)
                    {
                        OnProviderSelected?.Invoke(provider);
                    }
                }
            }

            // Always forwarded so base list actions still run.
            base.OnClientActionReceived(request);
        }
    }
}
