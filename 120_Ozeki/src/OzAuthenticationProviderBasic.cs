/*
 * Checks a login against the password kept in the local user's OzPowerPassword and reports the
 * result through the base class, which may still turn a success into a second-factor step.
 * ChangePassword uses the same user lookup and the same power.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The default provider: checks the password of a local user (admin included) against the
    /// password stored with the user.
    /// </summary>
    [OzA_Description("Users are authenticated using the passwords of the local users")]
    [DataContract(Name = "OzAuthenticationProviderBasic", Namespace = "Ozeki")]
    public class OzAuthenticationProviderBasic : OzAuthenticationProvider
    {
        public OzAuthenticationProviderBasic() : base()
        {
            // Fixed ID and Name, so every instance presents itself the same way.
            ID = "Basic login";
            Name = "Local users";
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            // The lookup ID is always Username + "@" + Domain; for example, "u1" and "d" give
            // "u1@d". It does not check for an "@" already in the username the way findUser does.
            string userID = request.Username + "@" + request.Domain;
            OzC user = OzConnectionManager.Instance[userID];
            OzPowerPassword power = user?.PowerHost.GetPower<OzPowerPassword>();

            OzAuthenticationResult res;
            // An unknown user and a user without a password power both give UserNotFound.
            if (power == null)
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserNotFound, "User '" + userID + "' not found");
            else if (power.IsPasswordMatch(request.Password))
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
            else
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Invalid username or password");

            // A UserSuccessfullyLoggedIn status set here can still become a two-factor status
            // before the result is returned.
            CallOnAuthenticationResult(res);
            return res;
        }

        public override OzPasswordChangeResultWithUser ChangePassword(string userID, string newPassword, string oldPassword)
        {
            OzPowerPassword power = OzConnectionManager.Instance[userID]?.PowerHost.GetPower<OzPowerPassword>();
            if (power == null)
                return new OzPasswordChangeResultWithUser(userID, OzPasswordChangeResult.Name.UserNotFound, "User '" + userID + "' not found");
            // A false return from the power's ChangePassword is reported as a wrong old password.
            if (!power.ChangePassword(oldPassword, newPassword))
                return new OzPasswordChangeResultWithUser(userID, OzPasswordChangeResult.Name.PasswordNotChanged, "The old password is not correct.");
            return new OzPasswordChangeResultWithUser(userID);
        }

        public override string ToString()
        {
            // This text is also the Description shown for this provider, because the base
            // GetDescription returns ToString.
            return "Basic authentication";
        }
    }
}
