using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents the result of a password change operation along with an optional reference to the associated user.
    /// </summary>
    [DataContract(Name = "OzPasswordChangeResultWithUser", Namespace = "Ozeki")]
    public class OzPasswordChangeResultWithUser : OzPasswordChangeResult
    {
        public string Username;

        /// <summary>
        /// Gets the user connection associated with the username of this object.
        /// </summary>        
        public OzC User => OzConnectionManager.Instance.FindConnectionByName(Username);

        /// <summary>
        /// The username comes first because the base parameters are optional and must come after
        /// it.
        /// </summary>
        public OzPasswordChangeResultWithUser(string username, Name result = Name.PasswordChangedSuccessfully, string errorMessage = "")
            : base(result, errorMessage)
        {
            Username = username;
        }
    }
}
