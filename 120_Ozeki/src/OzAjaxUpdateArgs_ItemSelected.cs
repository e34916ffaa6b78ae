/*
 * Event arguments for an item selection. They carry the base Ajax update data plus the selected
 * item, which only the constructors set; the one-argument constructor uses the base parameterless
 * constructor.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzAjaxUpdateArgs_ItemSelected : OzAjaxUpdateArgs
    {
        public object SelectedItem { get; private set; }

        public OzAjaxUpdateArgs_ItemSelected(OzHttpSession session, Dictionary<string, string> parameters, OzHttpResp response, object item)
            : base(session, parameters, response)
        {
            SelectedItem = item;
        }

        public OzAjaxUpdateArgs_ItemSelected(object item)
        {
            SelectedItem = item;
        }
    }
}
