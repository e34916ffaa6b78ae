/*
 * Holds the shared "HW" log source used by the hardware classes.
 */
using Ozeki;

namespace Ozeki
{
    public static class OzHW
    {
        public static OzLogSource LogSource = OzLogSource.Create("HW");
    }
}
