/*
 * Wraps a two-value enum, with Absolute as 0 and Relative as 1.
 */
namespace Ozeki
{
    public class XDRelation
    {
        public enum Name
        {
            Absolute,
            Relative
        }
    }
}
