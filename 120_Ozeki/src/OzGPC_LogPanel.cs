using System;
using Elements = Ozeki;

namespace Ozeki
{
    /// <summary>
    /// OzGPC_LogPanel is the log info panel in the OzGPC_Logviewer class.
    /// </summary>
    public class OzGPC_LogPanel : OzGPC_List
    {


        /// <summary>
        /// Column-less body list with no spacing between items.
        /// </summary>
        public OzGPC_LogPanel()
            : base()
        {
            this.Orientation = Elements.OzListItemType.Vertical;
            this.ItemDistance = "0";
        }

        /// <summary>
        /// Returning false means no child of this panel ever handles a request.
        /// </summary>
        protected override bool ProcessByChildren(OzHttpRequestParams request, Func<OzGPC, bool> func)
        {
    
            return false;
        }

    }
}
