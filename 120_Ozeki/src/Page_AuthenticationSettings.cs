/*
 * Presents user administration as a server-side navigation panel with three nodes: user accounts
 * through Page_Users, plus generic manager pages for user groups and authentication providers.
 */
namespace Ozeki
{
    public class Page_AuthenticationSettings : OzGPC_NavigationPanel
    {

        public Page_AuthenticationSettings() : base(OzContentStoreMode.ServerSide)
        {

            AddNode(CreateSelectorGPC(typeof(OzUser), "Setup users accounts", "Users"), new Page_Users());
            AddNode(CreateSelectorGPC(typeof(OzUserGroup), "Users can be assigned to multiple groups", "Groups"), new Page_Manager<OzUserGroup>());
            AddNode(CreateSelectorGPC(typeof(OzAuthenticationProvider), "Select your preferred authentication method", "Authentication"), new Page_Manager<OzAuthenticationProvider>());

        }
    }
}
