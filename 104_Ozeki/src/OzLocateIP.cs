/*
 * Declares an empty public class with no members or behavior.
 */
using System.Runtime.Serialization.Json;

namespace Ozeki
{
    public class OzLocateIP
    {
    }
}
