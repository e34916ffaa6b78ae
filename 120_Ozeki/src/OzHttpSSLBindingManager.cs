/*
 * Holds a shared binding manager, null until a derived class calls SetInstance.
 */
namespace Ozeki;

public abstract class OzHttpSSLBindingManager
{
    public static IOzHttpSSLBindingManager Instance { get; private set; }

    protected static void SetInstance(IOzHttpSSLBindingManager instance)
    {
        Instance = instance;
    }
}
