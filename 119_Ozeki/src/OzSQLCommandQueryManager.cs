/*
 * Item manager for queued SQL commands. Grids over it are OzGPC_SQLCommandGrid instances, and
 * TryExecute drains its whole content into a database connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzSQLCommandQueryManager : OzItemManager<OzSQLCommand>
    {
        public override OzGPC_Grid<OzSQLCommand> Grid(OzEntityDescription entityDescription = null, Expression<Func<OzSQLCommand, bool>> filter = null)
        {
            return new OzGPC_SQLCommandGrid(this, entityDescription);
        }

        public void TryExecute(OzC_Database connection)
        {
            var list = this.Select().Query();

            // Every command is removed before execution starts, so a command added back to this
            // manager during Execute stays. If Execute throws, the commands not yet run have
            // already been removed.
            this.Remove(list, true);

            foreach (var cmd in list)
            {
                connection.Execute(cmd);
            }
        }
    }

}
