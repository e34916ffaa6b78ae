using System;

namespace Ozeki
{
    /// <summary>
    /// One value row of a control table section: the property shown, the cell that shows it and
    /// the attribute that describes it, kept so the cell can be rebuilt when the property changes.
    /// </summary>
    public class OzControlTableEntry : IDisposable
    {
        public OzPropertyDesc Prop;
        public OzGPC_TableData TD;
        public OzA_Details_ControlTable A;

        public OzControlTableEntry(OzPropertyDesc prop, OzGPC_TableData td, OzA_Details_ControlTable a)
        {
            Prop = prop;
            TD = td;
            A = a;
        }

        /// <summary>
        /// Lets go of the row; the cell itself is disposed with its table.
        /// </summary>
        public void Dispose()
        {
            Prop = null;
            TD = null;
            A = null;
        }
    }
}
