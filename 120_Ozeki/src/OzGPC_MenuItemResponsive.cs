/*
 * A plain link menu entry whose state lives in its model: href, label markup, target and an
 * onclick fragment. The model's label is the menu name, or an image tag followed by the name once
 * an icon is set, while MenuName keeps the bare text. Its update-by-ID check returns false, and
 * its update and websocket registration overrides do nothing.
 */
namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_MenuItemResponsive_Model), "MenuItemResponsive")]
    public class OzGPC_MenuItemResponsive : OzGPC, IOzMenuItem
    {
        private string _name;

        /// <summary>
        /// The name is set before the icon because SetIcon builds the label from MenuName; in the
        /// reverse order the name setter would overwrite the label and drop the image.
        /// </summary>
        public OzGPC_MenuItemResponsive(string href, string label, string icon = null, string onclickjs = null)
        {
            Href = href;
            MenuName = label;
            if (!string.IsNullOrEmpty(icon))
            {
                SetIcon(icon);
            }
            if (!string.IsNullOrEmpty(onclickjs))
            {
                Model.OnClickJS = onclickjs;
            }
        }

        public OzGPC_MenuItemResponsive_Model Model
        {
            get { return base.Model as OzGPC_MenuItemResponsive_Model; }
        }

        public OzTargetPage Target
        {
            // The model stores the enum's attribute name, which is converted back on read.
            get { return OzA_NiceTypeName.GetEnumFromAttributeName<OzTargetPage>(Model.Target); }
            set { Model.Target = OzA_NiceTypeName.Get(value); }
        }

        public string OnClickJS
        {
            get { return Model.OnClickJS; }
            set { Model.OnClickJS = value; }
        }

        public string MenuName
        {
            get { return _name; }
            private set
            {
                _name = value;
                Model.Label = value;
            }
        }

        public string MenuIcon { get; private set; }

        public string Href
        {
            get { return Model.Href; }
            private set { Model.Href = value; }
        }

        public void SetIcon(string icon)
        {
            MenuIcon = icon;

            string img = "<img src='" + MenuIcon + "' class='MenuIcon'/>";
            Model.Label = img + MenuName;
        }

        public override string ToString()
        {
            return "Item: " + MenuName + " " + Href;
        }

        public override bool IndexAjax_UpdateRequestedByID(OzHttpRequestParams r)
        {
            return false;
        }

        protected override void IndexAjax_UpdateIfNeeded(OzHttpRequestParams request)
        {
        }

        public override void RegisterInSitemapForWebsocket(OzHttpRequestParamsBase r)
        {

        }
    }
}
