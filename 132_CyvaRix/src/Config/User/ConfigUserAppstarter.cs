/*
 * Adds a command string and a ProcessResponse flag to the base user settings; on a new instance
 * these are null and false.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserAppstarter : ConfigUser
    {
        [DataMember]
        [ConfigName("ExecuteCommand")]
        public string ExecuteCommand;

        [DataMember]
        [ConfigName("ProcessResponse")]
        public bool ProcessResponse;
    }
}
