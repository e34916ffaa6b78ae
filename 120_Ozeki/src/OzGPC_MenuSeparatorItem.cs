/*
 * A menu divider rendered as a separator list item; its empty name and null href let it pass
 * through name and URL matching like other entries.
 */
namespace Ozeki
{
    public class OzGPC_MenuSeparatorItem : OzGPC, IOzMenuItem
    {
        public string MenuName { get; set; }

        public OzGPC_MenuSeparatorItem()
        {
            MenuName = string.Empty;
            Href = null;
        }

        public string Href
        {
            get;
            set;
        }

        public override string IndexAsHTML(OzHttpRequestParams requestParams)
        {
            return "<li role='separator' class='divider'></li>";
        }
    }
}
