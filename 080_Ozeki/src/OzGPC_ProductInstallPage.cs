/*
 * A product install page that adds nothing to the V2 page it derives from.
 */
namespace Ozeki
{
	public class OzGPC_ProductInstallPage : OzGPC_ProductInstallPageV2
	{
		public OzGPC_ProductInstallPage(OzProduct product) : base(product)
		{ }
	}
}
