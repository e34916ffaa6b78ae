/*
 * Adds no fields; Create returns it for UserTypes.Asp.
 */
using System.Runtime.Serialization;

namespace CyvaRix.Config.User
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class ConfigUserAsp : ConfigUser
    {
    }
}
