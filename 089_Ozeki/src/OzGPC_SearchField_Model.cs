/*
 * Model for the search field: it holds the label and the text box and reports them as children.
 * Label is visited first, and SearchBox is skipped when that visit returns true.
 */
using System;

namespace Ozeki
{
    public class OzGPC_SearchField_Model : OzGPC_Model
    {
        public OzGPC_Label Label { get; set; }
        public OzGPC_TextBox SearchBox { get; set;}
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (IndexChildren(Label, function)) return true;
            return IndexChildren(SearchBox, function);
        }
    }
}
