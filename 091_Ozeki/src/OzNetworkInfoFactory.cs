/*
 * Returns network info by calling the assigned CreateManagerProcedure delegate on each request, or
 * the OzNetworkInfo_Mini singleton while no delegate is assigned.
 */
namespace Ozeki
{
    public class OzNetworkInfoFactory
    {
        public delegate IOzNetworkInfo CreateManagerType();

        public static CreateManagerType CreateManagerProcedure = null;

        public static IOzNetworkInfo CreateNetworkInfo()
        {
            if (CreateManagerProcedure == null)
            {
                return OzNetworkInfo_Mini.Instance;
            }

            return CreateManagerProcedure();
        }
    }
}
