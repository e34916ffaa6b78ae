using OzDev.GUI.HTML51;
using OzDev.GUI.OzCSS; 
using OzShare.Client_TreeView;

namespace Ozeki
{
    public class OzGPC_IM_TreeView : OzGPC_Container
    {
        public OzGPC_IM_TreeView()
        {
            // The fixed width and min width keep the panel at 300px and stop it shrinking in a
            // flex row.
            this.CSS.Background.Color = OzColor.Red;
            this.CSS.Box.Width = "300px"; 
            this.CSS.Box.MinWidth = "300px"; 
        }
    }
}
