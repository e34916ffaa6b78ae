/*
 * Builds a toolbar area of numRows empty toolbar rows. Each row is kept in Rows and added as a
 * child in the same order. The area has a light gray background.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ToolbarContainer : OzGPC_List
    {
        public List<OzGPC_List> Rows;

        public OzGPC_ToolbarContainer(int numRows = 1)
        {
            Rows = new List<OzGPC_List>();
            for (int i = 0; i < numRows; i++)
            {
                var row = new OzGPC_ToolbarBase();
                Rows.Add(row);
                Add(row);
            }
            this.CSS.Background.Color = OzColor.LightGray;
            CSSUpdate();
        }
    }
}
