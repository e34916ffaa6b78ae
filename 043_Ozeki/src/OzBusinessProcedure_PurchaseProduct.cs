/*
 * Purchase-product task whose DoExecute just returns the base OzTask result.
 */
namespace Ozeki
{
	public class OzBusinessProcedure_PurchaseProduct : OzTask
    {

		protected override OzTaskExecutionMode DoExecute()
		{
			return base.DoExecute();
		}

     }
}
