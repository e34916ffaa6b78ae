/*
 * Vertical list of three stacked containers, for title, content and status, with no gap between
 * them and styled through the TCS classes of its stylesheet.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_TitleContentStatus : OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();

            list.Add(new OzHtmlHead_CSS("TitleContentStatus.css"));

            return list;
        }
        /// <summary>
        /// The order of the Add calls sets the vertical order: the title on top and the status
        /// container at the bottom.
        /// </summary>
        public OzGPC_TitleContentStatus()
            : base()
        {
            this.Orientation = OzListItemType.Vertical;
            this.ItemDistance = "0";

            Title = new OzGPC_Container();
            Content = new OzGPC_Container();
            Status = new OzGPC_Container();

            this.Class += " TitleContentStatus";
            Title.Class = "TCSTitle";
            Content.Class = "TCSContent";
            Status.Class = "TCSFooter";

            this.Add(Title);
            this.Add(Content);
            this.Add(Status);
        }

        public OzGPC_Container Title { get; private set; }
        public OzGPC_Container Content { get; private set; }
        public OzGPC_Container Status { get; private set; }
    }
}
