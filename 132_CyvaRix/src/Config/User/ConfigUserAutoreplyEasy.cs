/*
 * Adds a free-text AutoReplyType, with no check here, and reply script fields to the base user
 * settings.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserAutoreplyEasy : ConfigUser
    {
        [DataMember]
        [ConfigName("AutoReplyType")]
        public string    AutoReplyType;

        [DataMember]
        [ConfigName("ReplyScript")]
        public string ReplyScript;

        [DataMember]
        [ConfigName("ReplyScriptFile")]
        public string ReplyScriptFile;
    }
}
