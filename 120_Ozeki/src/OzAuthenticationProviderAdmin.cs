/*
 * Authentication provider for the local admin login. It checks the request's password against the
 * admin@localhost connection and reports each outcome through CallOnAuthenticationResult before
 * returning it.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Description("The admin user can login using this authentication provider")]
    [DataContract(Name = "OzAuthenticationProviderAdmin", Namespace = "Ozeki")]
    public class OzAuthenticationProviderAdmin : OzAuthenticationProvider
    {
        public OzAuthenticationProviderAdmin() : base()
        {
            Init();
        }

        private void Init()
        {
            ID = "Admin login";            
            Name = "Admin user";
            // Adds the "System users" group to the provider's groups, creating the group if it is
            // missing; the key check keeps it from being added twice.
            OzUserGroup grp = OzUserGroupManager.Instance.FindOrCreateGroup("System users", true);            
            if(!Groups.ContainsKey(grp.ID))
            {
                Groups.Add(grp);
            }
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            // A missing connection, or one at that ID that is not an OzUserAdmin, gives
            // UserNotFound.
            OzUserAdmin admin = OzConnectionManager.Instance["admin@localhost"] as OzUserAdmin;
            if (admin == null)
            {
                OzAuthenticationResult res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserNotFound, "User 'admin' not found");
                CallOnAuthenticationResult(res);
                return res;
            }

            if (admin.PowerHost.GetPower<OzPowerPassword>().IsPasswordMatch(request.Password))
            {
                OzAuthenticationResult res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                CallOnAuthenticationResult(res);
                return res;
            }

            OzAuthenticationResult res2 = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Invalid username or password");

            CallOnAuthenticationResult(res2);
            return res2;
        }

        public override string ToString()
        {
            return "Admin authentication";
        }
    }
}
