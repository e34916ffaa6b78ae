/*
 * Base profile holding the kernel instance that program startup takes over.
 */
namespace Ozeki
{
    public class OzAppProfile
    {
        public ZaltaVel Kernel;
    }
}
