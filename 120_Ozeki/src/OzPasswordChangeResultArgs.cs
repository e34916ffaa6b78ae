using System;

namespace Ozeki
{
    /// <summary>
    /// Represents the result of a password change operation and optionally includes information about the user. 
    /// </summary>
    public class OzPasswordChangeResultArgs : EventArgs
    {
        public string Username;
        public OzPasswordChangeResultWithUser Result;

        /// <summary>
        /// The result comes before the username in the parameters, which is the reverse of the
        /// field order.
        /// </summary>
        public OzPasswordChangeResultArgs(OzPasswordChangeResultWithUser result, string username)
        {
            Username = username;
            Result = result;
        }
    }
}
