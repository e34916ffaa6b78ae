namespace Ozeki
{
    /// <summary>
    /// Installs the Windows SSL binding manager as the shared instance (019's Linux factory does
    /// the same for Linux).
    /// </summary>
    public class OzHttpSSLBindingManagerFactory_Windows : OzHttpSSLBindingManager
    {
        public static void TakeOver()
        {
            SetInstance(new OzHttpSSLBindingManager_Windows());
        }
    }
}
