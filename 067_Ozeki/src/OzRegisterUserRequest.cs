/*
 * Registration request that sends the "register" action with the new account's username, password,
 * full name and key pair. It also inherits the base request's version code and timestamp.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract()]
    class OzRegisterUserRequest : OzChatRequest
    {
        [DataMember]
        public string username;
        [DataMember]
        public string password;
        [DataMember]
        public string fullname;
        [DataMember]
        public string privatekey;
        [DataMember]
        public string publickey;


        /// <summary>
        /// Going through base("register") also runs the default constructor, so version and
        /// timestamp are set.
        /// </summary>
        public OzRegisterUserRequest() : base("register")
        {
        }
    }
}
