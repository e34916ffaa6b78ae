using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents the result of a password change operation.
    /// </summary>
    [DataContract(Name = "OzPasswordChangeResult", Namespace = "Ozeki")]
    public class OzPasswordChangeResult
    {
        /// <summary>
        /// The enum values are serialized by name through the DataMember Value.
        /// </summary>
        public enum Name
        {
            /// <summary>
            /// The password change operation is not supported.
            /// </summary>
            PasswordChangeNotSupported,
            /// <summary>
            /// The operation was successful, and the password was changed.
            /// </summary>
            PasswordChangedSuccessfully,
            /// <summary>
            /// The password was not changed. There may be multiple reasons for this, such as incorrect credentials,
            /// or problems on the given server.
            /// </summary>
            PasswordNotChanged,
            /// <summary>
            ///  The user was not found in the system (likely in the database). This may occur if the information is incorrect,
            ///  or the user has been recently deleted.
            /// </summary>
            UserNotFound
        }

        /// <summary>
        /// The private setter keeps results fixed after construction. The data contract serializer
        /// can still set it.
        /// </summary>
        [DataMember]
        public Name Value { get; private set; }

        /// <summary>
        /// Detailed description about the result of the operation. Additional information can be found in this string.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The defaults mean success with an empty message. An empty constructor call reports
        /// success.
        /// </summary>
        public OzPasswordChangeResult(Name result = Name.PasswordChangedSuccessfully, string errorMessage = "")
        {
            Value = result;
            ErrorMessage = errorMessage;
        }
    }
}
