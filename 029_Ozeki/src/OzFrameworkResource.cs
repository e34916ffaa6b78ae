/*
 * Base whose virtual metadata properties return null, or 0 for Order, until a resource set
 * overrides them.
 */
namespace Ozeki
{
    public class OzFrameworkResource
    {
        public virtual string GetName { get { return null; } }
        public virtual string GetDescription { get { return null; } }

        public virtual string GetIcon { get { return null; } }

        public virtual int Order { get { return 0; } }
    }
}
