/*
 * A full-width page holding only a log viewer bound to the Terminal app's log source.
 */
namespace Ozeki
{
    class Page_Terminal_Events:OzGPC_List
    {
        public Page_Terminal_Events() : base()
        {
            
            CSS.Box.Width = "100%";
            CSSUpdate();
            
            var l_logPanel = new OzGPC_Logviewer(OzAppTerminal.Instance.LogSource);
            Add(l_logPanel, "100%", "auto");
        }

    }
}
