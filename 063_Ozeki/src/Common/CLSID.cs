/*
 * Internal static holder of a single GUID-form string constant, ClrStrongName.
 */
namespace Ozeki.Common
{
    internal static class CLSID
    {
		public const string ClrStrongName = "B79B0ACD-F5CD-409b-B5A5-A16244610B92";
    }
}
