/*
 * Common base contract for file manager items, which can delete themselves.
 */
namespace Ozeki
{
	public interface IOzFM
	{
		void Delete();
    }
}
