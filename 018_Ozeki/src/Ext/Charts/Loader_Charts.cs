/*
 * Holds an empty class whose constructor does nothing.
 */
namespace Ozeki.Ext.Charts
{
    public class Loader_Charts
    {
        public Loader_Charts()
        {
        }
    }
}
