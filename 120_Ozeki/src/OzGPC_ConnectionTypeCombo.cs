/*
 * Type combo box that passes the shared connection manager instance to its base.
 */
using System;

namespace Ozeki
{
    public class OzGPC_ConnectionTypeCombo : OzGPC_ComboBoxByType
    {
        public OzGPC_ConnectionTypeCombo(string name, Type type)
            : base(name, OzConnectionManager.Instance, type)
        {

        }
    }
}
