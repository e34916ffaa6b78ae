/*
 * Adds no fields; Create returns it for UserTypes.AutoreplyDatabase.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserAutoreplyDatabase : ConfigUser
    {
    }
}
