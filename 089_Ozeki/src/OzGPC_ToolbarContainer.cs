using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ToolbarContainer : OzGPC_List
    {
        public List<OzGPC_List> Rows;

        public OzGPC_ToolbarContainer(int numRows = 1)
        {
            this.CSS.Background.Color = OzColor.LightGray;
            // Called after the background color is set so the update includes the light gray.
            CSSUpdate();
        }
    }
}
