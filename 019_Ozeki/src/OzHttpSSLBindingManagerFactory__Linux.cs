/*
 * TakeOver registers the Linux SSL binding manager as the shared OzHttpSSLBindingManager instance.
 */
namespace Ozeki
{
    public class OzHttpSSLBindingManagerFactory__Linux : OzHttpSSLBindingManager
    {
        public static void TakeOver()
        {
            SetInstance(new OzHttpSSLBindingManager_Linux());
        }
    }
}
