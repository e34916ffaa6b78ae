using System;

namespace Ozeki
{
    /// <summary>
    /// This model holds the dialog's parts for the Dialog.html template.
    /// </summary>
    public class OzGPC_Dialog_Model : OzGPC_List_Model
    {
        public OzGPC Title { get; set; }
        public OzGPC_Label Close { get; set; }
        public OzGPC Content { get; set; }
        public string AutoShow { get; set; } //true , false
        public string InnerClass { get; set; }
        public OzGPC_MessageBox AreYouSure { get; set; }

        /// <summary>
        /// Children are searched in the order Title, Content, Close, AreYouSure, then the base
        /// list. The search stops at the first match.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Title, function))
            {
                return true;
            }

            if (IndexChildren(Content, function))
            {
                return true;
            }

            if (IndexChildren(Close, function))
            {
                return true;
            }

            if (IndexChildren(AreYouSure, function))
            {
                return true;
            }

            return base.IndexChildren(function);
        }
    }
}
