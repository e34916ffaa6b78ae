/*
 * Supplies OzMessageX instances to the OZX library; TakeOver installs this factory as the shared
 * OzxMessageFactory.Instance.
 */
using OZX;

namespace Ozeki
{
    public class OzMessageFactory : IOzxMessageFactory
    {
        public IOzxMessage Create()
        {
            return new OzMessageX();
        }

        public static void TakeOver()
        {
            OzxMessageFactory.Instance = new OzMessageFactory();
        }
    }
}
