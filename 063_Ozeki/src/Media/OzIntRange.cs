/*
 * Integer min and max pair, fixed at construction and not validated; OzChannelFiltering checks the
 * bounds itself.
 */
namespace Ozeki.Media
{
    public class OzIntRange
    {
        public int Max { get; private set; }
        public int Min { get; private set; }

        public OzIntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
