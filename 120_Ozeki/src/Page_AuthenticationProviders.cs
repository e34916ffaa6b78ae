/*
 * Shows the authentication providers by adding the manager singleton's admin view, taken as an
 * OzGPC_GWF<OzAuthenticationProvider>, to this list.
 */
using System.Text.Json;
using System.Xml.Serialization;

namespace Ozeki
{
    [OzA_Icon("TwoUsers_TypeIcon.svg")]
    [OzA_NiceTypeName("Authentication providers")]
    [OzA_Description("You may setup various athentication methods to authenticate your users.")]
    public class Page_AuthenticationProviders : OzGPC_List
    {
        public Page_AuthenticationProviders()
        {
            var adm = OzAuthenticationProviderManager.Instance.Admin() as OzGPC_GWF<OzAuthenticationProvider>;
            base.Add(adm);
        }
    }
}
