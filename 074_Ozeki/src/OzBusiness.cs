/*
 * Base class for a business module. SetupBusiness does nothing, and each Register method returns a
 * new empty list. A subclass overrides them to add its own setup, event types, procedure types and
 * triggers.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_NiceTypeName("Business")]
    public class OzBusiness : OzManagedItem
    {
        public virtual void SetupBusiness()
        {
        }

        /// <summary>
        /// Each call builds a new list, so a caller may add to the result without changing what
        /// later calls return.
        /// </summary>
        public virtual List<OzBusinessEventType> RegisterBusinessEventTypes()
        {
            return new List<OzBusinessEventType>();
        }
        public virtual List<OzBusinessProcedureType> RegisterBusinessProcedureTypes()
        {
            return new List<OzBusinessProcedureType>();
        }
        public virtual List<OzBusinessProcedureTrigger> RegisterBusinessProcedureTriggers()
        {
            return new List<OzBusinessProcedureTrigger>();
        }
    }
}
