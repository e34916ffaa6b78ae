/*
 * Holds a camera account's name, password and level, serialized through DataContract; UserLevel
 * can be changed only from inside this assembly.
 */
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "CameraUser", Namespace = "Ozeki.Camera")]
    public class CameraUser : ICameraUser
    {
        /// <summary>
        /// Leaves UserLevel at its enum default.
        /// </summary>
        public CameraUser()
        {
        }

        public CameraUser(CameraUserLevel userLevel)
        {
            UserLevel = userLevel;
        }

        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public CameraUserLevel UserLevel { get; internal set; }

        public override string ToString()
        {
            // Formats as "name - level"; a null UserName gives an empty name part, because
            // string.Format treats null as empty.
            return string.Format("{0} - {1}", UserName, UserLevel.ToString());
        }
    }
}
