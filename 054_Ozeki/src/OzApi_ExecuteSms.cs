/*
 * Provides one lazily created instance shared by the whole process, using double-checked locking.
 * The first check skips the lock once the instance exists. The second check, inside the lock,
 * stops two threads that both passed the first check from each creating one. The private
 * constructor leaves Instance as the only way in.
 */
namespace Ozeki;

public class OzApi_ExecuteSms : OzApi_Execute
{
    private static OzApi_ExecuteSms _instance;

    public static OzApi_ExecuteSms Instance
    {
        get
        {
            if (_instance is not null)
            {
                return _instance;
            }

            lock (_sync)
            {
                if (_instance is not null)
                {
                    return _instance;
                }

                _instance = new OzApi_ExecuteSms();
                return _instance;
            }
        }
    }

    private OzApi_ExecuteSms()
    {
    }

    static readonly object _sync = new object();
}
