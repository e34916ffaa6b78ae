/*
 * Serializable credential pair with private setters; the constructor stores the password argument
 * unchanged in Key.
 */
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class UserAuthInfo
    {
        [DataMember]
        public string Username { get; private set; }

        [DataMember]
        public string Key { get; private set; }

        public UserAuthInfo(string username, string password)
        {
            Username = username;
            Key = password;
        }
    }
}
