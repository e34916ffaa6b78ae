/*
 * A connections panel whose grid columns and Add form are built from OzC_SMSClient instead of the
 * base connection type.
 */
using System;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_SMSConnections : OzGPC_Connections
    {
        public OzGPC_SMSConnections(Expression<Func<OzC, bool>> condition, string caption = "")
            : base(condition, caption)
        {
        }

        protected override Type GetFormType()
        {
            return typeof(OzC_SMSClient);
        }
    }
}
