/*
 * Toolbar button that holds another control, hidden, inside itself. On click it calls the
 * client-side SetFullscreen with that control's ID, and its page load handler passes the same ID
 * to FullScreenToolbarOnload.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ozeki
{
    public class OzGPC_ToolbarButton_Fullscreen : OzGPC_ToolbarButton
    {

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();

            list.Add(new OzHtmlHead_Script("BlueToolbarButtonFullscreen.js"));

            return list;
        }
        public OzGPC_ToolbarButton_Fullscreen(string imgPath, string caption, string hint, OzGPC gpcToFullscreen)
            : base(imgPath, caption, hint)
        {
            // The target control starts out hidden with display none.
            gpcToFullscreen.CSS.Box.Display = BoxDisplay.None;
            gpcToFullscreen.CSSUpdate();
            OnLoad = "FullScreenToolbarOnload(" + gpcToFullscreen.ID + ");";
            Add(gpcToFullscreen);
            JS.Script.InitScript(OzScriptType.OnClick); //hamarabb lefusson le, mint betoltodik a js, 
            JS.Script.OnClick.Function = new OzJSFunction("SetFullscreen(" + gpcToFullscreen.ID + ");");
        }
    }
}
