/*
 * A string version of the editable combo box. Each constructor passes its arguments unchanged to
 * the generic base, so options, typed text and Value are all plain strings.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ComboBoxEditable : OzGPC_ComboBoxEditable<string>
    {
        public OzGPC_ComboBoxEditable() : base()
        {
        }

        public OzGPC_ComboBoxEditable(string name) : base(name)
        {
        }

        public OzGPC_ComboBoxEditable(string name, string nullOption) : base(name, nullOption)
        {
        }

        public OzGPC_ComboBoxEditable(string name, string nullOption, List<string> options) : base(name, nullOption, options)
        {
        }
    }
}
