/*
 * Plain item manager for business entity properties; each entity description builds one and makes
 * it persistent.
 */
namespace Ozeki
{
	public class OzBusinessEntityPropertyManager : OzItemManager<OzBusinessEntityProperty>
	{
        
    }
}
