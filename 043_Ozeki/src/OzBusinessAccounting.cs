/*
 * Accounting business that registers a single trigger, for license purchase; the trigger is
 * returned newly constructed, with no properties set.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzBusinessAccounting : OzBusiness
    {
        public override List<OzBusinessProcedureTrigger> RegisterBusinessProcedureTriggers()
        {
            return new List<OzBusinessProcedureTrigger>() { createBusinesProcedure_LicensePurchase() };
        }

        private OzBusinessProcedureTrigger createBusinesProcedure_LicensePurchase()
        {
            var t = new OzBusinessProcedureTrigger();

            return t;
        }
    }
}
