using System;

namespace Ozeki
{
    /// <summary>
    /// Account that can log in and out and reports the result through events.
    /// </summary>
    public interface IOzAccount
    {
        /// <summary>
        /// Name of the account
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Logins this account.
        /// </summary>
        void Login();

        /// <summary>
        /// Logouts this account.
        /// </summary>
        void Logout();

        /// <summary>
        /// Determines whether this this account is logged in.
        /// </summary>
        /// <returns>
        /// <c>true</c> if logged in; otherwise, <c>false</c>.
        /// </returns>
        bool IsLoggedIn();

        /// <summary>
        /// Occurs when [on login successful].
        /// </summary>
        event EventHandler OnLoginSuccessful;

        /// <summary>
        /// Occurs when [on login failed].
        /// </summary>
        event EventHandler<OzEventArgs<string>> OnLoginFailed;

        /// <summary>
        /// Occurs when [on logout].
        /// </summary>
        event EventHandler OnLogout;
    }
}
