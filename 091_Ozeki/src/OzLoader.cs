/*
 * Empty virtual hooks that a subclass overrides to create types, features and apps for the given
 * context.
 */
namespace Ozeki
{
    public class OzLoader
    {
        public virtual void CreateTypes(object context)
        {
        }

        public virtual void CreateFeatures(object context)
        {
        }

        public virtual void CreateApps(object context)
        {
        }
    }
}
