/*
 * Builds a table of connections from the given manager, one row per item with a status LED, a
 * full-size type icon with shared overlay, and a link labelled with the item's ID, and adds a
 * participant list stylesheet to the page head.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki;

namespace Ozeki
{
    public class OzGPC_ParticipantList : OzGPC_Table
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var headList = base.HeadElements();
            headList.Add(new OzHtmlHead_CSS("ParticipantList.css"));
            return headList;
        }

        public OzGPC_ParticipantList(OzItemManager<OzC> users)
        {
            var e = users;
            foreach (var email in e.Select().Query())
            {
                var tableRow = new OzGPC_TableRow();
                tableRow.AddTableData(new OzGPC_ConnectionStatusIndicationLed(email), 1);
                // Passing false selects the non-mini icon size.
                tableRow.AddTableData(new OzGPC_ConnectionTypeIcon_WithSharedIndication(email, false), 1);
                // The link target is "?a=" followed by the item's URL.
                tableRow.AddTableData(new OzGPC_Hyperlink("?a=" + email.GetURL(), email.ID), 1);
                AddRow(tableRow);
            }
        }
    }
}
