using System.Collections.Generic;

namespace Ozeki
{
    public class BelnoLor_ToolbarContainer : BelnoLor_List
    {
        public List<BelnoLor_List> Rows;

        public BelnoLor_ToolbarContainer(int numRows = 1)
        {
            this.CSS.Background.Color = OzColor.LightGray;
            // Called after the background color is set so the update includes the light gray.
            CSSUpdate();
        }
    }
}
