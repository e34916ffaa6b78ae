/*
 * Treats only RegistrationSucceeded as registered; every other RegState reports false.
 */
namespace Ozeki.VoIP
{
    public static class RegStateEx
    {
        public static bool IsRegistered(this RegState state)
        {
            return state == RegState.RegistrationSucceeded;
        }
    }
}
