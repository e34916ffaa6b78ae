using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Table which automatically takes the color of odd and even numbered rows.
    /// It has a default class name, it is automatical, one must not touch it.
    /// </summary>
    public class OzGPC_TableAlternatingColor : OzGPC_Table
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> heads = base.HeadElements();
            heads.Add(new OzHtmlHead_CSS("TableAlternating.css"));
            return heads;
        }

        /// <summary>
        /// The fixed class name is what the stylesheet added above selects on, so changing it
        /// breaks the striping.
        /// </summary>
        public OzGPC_TableAlternatingColor() : base() {  Class = "TableAlternating"; }
      
    }
}
