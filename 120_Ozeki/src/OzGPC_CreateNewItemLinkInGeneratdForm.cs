/*
 * A clickable "Click here to create" label styled as a hyperlink, with an on-click script. A click
 * asks its combo box to open the create-item form before the normal click handling runs.
 */
using Ozeki;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
namespace Ozeki
{
    public class OzGPC_CreateNewItemLinkInGeneratdForm<T> : OzGPC_Label where T: OzManagedItem, new()
    {
        private OzGPC_ComboBox4ItemManager<T> _combobox;
        
        public OzGPC_CreateNewItemLinkInGeneratdForm(OzGPC_ComboBox4ItemManager<T> combobox) : base("Click here to create")
        {
            _combobox = combobox;
            Class = "HyperLink";
            JS.Script.InitScript(OzScriptType.OnClick);
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            _combobox.CreateType(e.Request);
            return base.CallOnClick(e);
        }
    }
}
