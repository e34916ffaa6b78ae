/*
 * Declares an empty loader class whose constructor does nothing.
 */
using Ozeki;

namespace Ozeki.Ext.P2P.Simple
{
    public class Loader_P2P_Simple
    {
        #region Methods

        public Loader_P2P_Simple()
        {
        }

        #endregion
    }
}
