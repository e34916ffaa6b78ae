using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Form input of a list of strings: a text area with one entry per line.
    /// </summary>
    public class OzGPC_ListEditor : OzGPC_TextArea
    {
        public override void SetValue(object value)
        {
            if (value is IEnumerable<string> list)
            {
                base.SetValue(String.Join("\n", list));
                return;
            }
            base.SetValue(value);
        }

        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = (from ?? "").Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            return true;
        }
    }
}
