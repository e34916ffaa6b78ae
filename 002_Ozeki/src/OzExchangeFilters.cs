/*
 * Grid filters bounding exchange rows by ReferenceDate: From starts fourteen days back and keeps
 * rows from midnight of its day, To starts at now and keeps rows before the following midnight.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_CurrencyFromDate : OzGridFilterDatetime<OzExchange>
    {

        public OzGPC_CurrencyFromDate(OzItemFilter<OzExchange> filter) : base(filter)
        {

            Value = OzDateTime.Now.AddDays(-14);
            OnFilterMethod(update: false);
        }

        protected override Expression<Func<OzExchange, bool>> GetExpression()
        {
            DateTime value = Value;

            return (x => x.ReferenceDate >= value.Date);
        }
    }

    public class OzGPC_CurrencyToDate : OzGridFilterDatetime<OzExchange>
    {

        public OzGPC_CurrencyToDate(OzItemFilter<OzExchange> filter) : base(filter)
        {

            Value = OzDateTime.Now;
            OnFilterMethod(update: false);
        }

        protected override Expression<Func<OzExchange, bool>> GetExpression()
        {
            // Adding a day and then taking Date makes the bound exclusive at the next midnight, so
            // a To value of 15:00 still admits rows from later that day.
            DateTime value = Value.AddDays(1.0);
            return (x => x.ReferenceDate < value.Date);
        }
    }
}
