/*
 * Reads and writes a form field's value on an entity through reflection and chooses the target by
 * owner type. The target is the entity itself when the field's owner type is assignable from it.
 * Otherwise it is the matching power of an entity that is a power host. When neither applies, a
 * read returns null and a write does nothing.
 */
using Ozeki.Framework.Logic;
using Ozeki.Libs.Plugins;

namespace Ozeki
{
    public static class OzPropertyTreeItemEx
    {
        public static object GetPropertyValue(this OzPropertyTreeItem propertyInfo, object ent)
        {
            object result = null;
            if (propertyInfo.OwnerType.IsAssignableFrom(ent.GetType()))
            {
                result = propertyInfo.Info.GetValue(ent, null);
            }
            else if (typeof(IOzPowerHost).IsAssignableFrom(ent.GetType()))
            {
                OzPowerHost tempHost = (ent as IOzPowerHost).PowerHost;
                var powerTypes = tempHost.GetPowers();
                foreach (System.Type type in powerTypes)
                {
                    if (type == propertyInfo.OwnerType)
                    {
                        OzPower power = tempHost.GetPower(type);
                        result = propertyInfo.Info.GetValue(power, null);
                        break;
                    }
                }
            }
            return result;
        }

        public static void SetPropertyValue(this OzPropertyTreeItem propertyInfo, object ent, object value)
        {
            // ent must not be null, because its runtime type is taken first.
            if (propertyInfo.OwnerType.IsAssignableFrom(ent.GetType()))
            {
                propertyInfo.Info.SetValue(ent, value, null);
            }
            else if (typeof(IOzPowerHost).IsAssignableFrom(ent.GetType()))
            {
                OzPowerHost tempHost = (ent as IOzPowerHost).PowerHost;
                var powerTypes = tempHost.GetPowers();
                foreach (System.Type type in powerTypes)
                {
                    // Unlike the read, this loop does not stop at the first match, so every listed
                    // power type equal to the owner type is written.
                    if (type == propertyInfo.OwnerType)
                    {
                        OzPower power = tempHost.GetPower(type);
                        propertyInfo.Info.SetValue(power, value, null);
                    }
                }
            }
        }
    }
}
