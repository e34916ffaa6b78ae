/*
 * Data-contract subclass of OzSQLCommandQueryManager that adds no members of its own.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
[DataContract]
    public class OzSQLCommandPendingManager : OzSQLCommandQueryManager
  {
  }
}
