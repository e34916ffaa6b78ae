/*
 * Accumulates the execution count and total milliseconds for one named source and exposes the
 * average for listing.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Performance entry", Plural = "Performance entries")]
    public class OzThreadPerformanceEntry : OzManagedItemWithVisibleName
    {
        private int _execCount;

        private long _execTime;

        [OzA_List("Execution count")]
        public int ExecCountInList => _execCount;

        [OzA_List("Execution time (ms)")]
        public long ExecTimeInList => _execTime;

        /// <summary>
        /// Integer-truncated mean, or 0 when nothing was measured; for example, 250 ms over 3 runs
        /// gives 83.
        /// </summary>
        [OzA_List("Execution time avg (ms)")]
        public int ExecTimeAvg => _execCount == 0 ? 0 : (int)(_execTime / (double)_execCount);


        public void Measure(OzThreadMessage msg)
        {
            // A run that finishes within the same tick gives 0 and is not counted.
            long diff = msg.Executecompleted - msg.Executestarted;

            if (diff <= 0)
            {
                return;
            }

            _execTime += diff;
            _execCount++;
        }


        public void Measure(int totms)
        {
            _execTime += totms;
            _execCount++;
        }
    }
}
