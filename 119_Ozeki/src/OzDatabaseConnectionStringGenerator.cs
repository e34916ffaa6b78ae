/*
 * Base connection string builder. Its MakeConnectionString returns an empty string unless a
 * database-specific subclass overrides it.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzDatabaseConnectionStringGenerator
    {
        public virtual string MakeConnectionString()
        {
            return string.Empty;
        }
    }

}
