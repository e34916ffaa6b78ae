/*
 * Replaces the shared VoIP test provider with one that builds the Windows telephone test panel;
 * the loader's CreateTypes calls TakeOver.
 */
using Ozeki.Voip;

namespace Ozeki
{
    public class OzTelephoneVoIPTest_Provider_Windows : OzTelephoneVoIPTest_Provider
    {
        public static void TakeOver()
        {
            SetInstance(new OzTelephoneVoIPTest_Provider_Windows());
        }

        public override OzGPC GetTestGPC(OzC_TelephoneVoIP telephone)
        {
            return new OzGPC_TelephoneVoIP_Test(telephone);
        }
    }
}
