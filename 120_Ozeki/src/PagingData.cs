/*
 * Paging window with From and To bounds and a Count; the shown code sets them only in the
 * constructor.
 */
namespace Ozeki
{
    public class PagingData
    {
        public int From { get; private set; }

        public int To { get; private set; }

        public int Count { get; private set; }

        public PagingData(int from, int to, int count)
        {
            From = from;
            To = to;
            Count = count;
        }
    }
}
