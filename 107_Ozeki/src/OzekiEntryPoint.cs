/*
 * Empty marker class; Program uses its type to find this assembly's file path.
 */
namespace Ozeki
{
    class OzekiEntryPoint
    {
    }
    
}
