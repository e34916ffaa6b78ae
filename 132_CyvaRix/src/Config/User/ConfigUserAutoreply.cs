/*
 * Adds a response limit, an inline reply script and a script file path to the base user settings.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserAutoreply : ConfigUser
    {
        [DataMember]
        [ConfigName("ResponseLimit")]
        public int ResponseLimit;

        [DataMember]
        [ConfigName("ReplyScript")]
        public string ReplyScript;

        /// <summary>
        /// The key is "ReplyScript_File" with an underscore, while ConfigUserAutoreplyEasy keys its
        /// field of the same name "ReplyScriptFile".
        /// </summary>
        [DataMember]
        [ConfigName("ReplyScript_File")]
        public string ReplyScriptFile;
    }
}
