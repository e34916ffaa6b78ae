/*
 * Business entity for order fulfilment that declares no members of its own.
 */
namespace Ozeki
{
	public class OzFullfillmentManager : OzBusinessEntity
    {

        #region functions
        #endregion
    }
}
