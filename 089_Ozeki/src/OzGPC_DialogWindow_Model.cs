using System;

namespace Ozeki
{
    /// <summary>
    /// Holds the window parts that the dialog renders and indexes.
    /// </summary>
    public class OzGPC_DialogWindow_Model : OzGPC_Dialog_Model
    {
        public OzGPC_Image TitleIcon { get; set; }
        public OzGPC_Image DialogIcon { get; set; }
        public OzGPC_List ButtonList { get; set; }
        public OzGPC_List ContentList { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Parts are visited in order title icon, dialog icon, buttons, content, and the walk
            // stops at the first true callback result.
            if (IndexChildren(TitleIcon, function)) { return true; }
            if (IndexChildren(DialogIcon, function)) { return true; };
            if (IndexChildren(ButtonList, function)) { return true; };
            if (IndexChildren(ContentList, function)) { return true; };
            return base.IndexChildren(function);
        }
    }
}
