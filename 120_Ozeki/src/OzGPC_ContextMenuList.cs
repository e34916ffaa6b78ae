/*
 * Attaches context menus to a source component and holds menus and source in one list, adding the
 * context-menu script and stylesheet to the page head. A right menu opens on the browser's
 * context-menu event and a left menu on a plain click. Each menu gets an id built from the
 * source's id and starts hidden, and each handler calls OzContextMenuFunction with the source id
 * and then clientAction with its event name. The source is added after the menus, and Dispose
 * releases whichever menus were attached before the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_ContextMenuList : OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_Script("ContextMenu.js"));
            headElements.Add(new OzHtmlHead_CSS("ContextMenu.css"));
            return headElements;
        }

        public OzGPC_ContextMenuList() : base()
        {
            ItemDistance = "0";
        }

        public OzGPC_ContextMenuList(OzGPC source, OzGPC_ContextMenu menu) : this(source, menu, false)
        {
        }

        public OzGPC_ContextMenuList(OzGPC source, OzGPC_ContextMenu menu, bool menuIsLeft) : this()
        {
            Setups(source, menu, menuIsLeft);
        }

        public OzGPC_ContextMenuList(OzGPC source, OzGPC_ContextMenu menuRight, OzGPC_ContextMenu menuLeft) : this()
        {
            AddLeftMenu(source, menuLeft);
            AddRightMenu(source, menuRight);

            base.Add(source);
        }

        private OzGPC_ContextMenu MenuRight;
        private OzGPC_ContextMenu MenuLeft;

        protected void Setups(OzGPC source, OzGPC_ContextMenu menu, bool menuIsLeft)
        {
            if (menuIsLeft)
            {
                AddLeftMenu(source, menu);
            }
            else
            {
                AddRightMenu(source, menu);
            }

            // Skipped when the source is already in the list, so it is never placed twice.
            if (!base.Contains(source))
            {
                base.Add(source);
            }
        }

        protected void AddLeftMenu(OzGPC source, OzGPC_ContextMenu menuLeft)
        {
            source.JS.Script.InitScript(OzScriptType.OnClick);
            // stopPropagation keeps the click from reaching the handlers of enclosing elements.
            source.JS.Script.OnClick.Function = new OzJSFunction(@" OzContextMenuFunction(this.id, event, true); clientAction(this.id, 'ca=OnClick'); event.stopPropagation();");

            MenuLeft = menuLeft;
            // The suffix differs from the right menu's, so both menus on one source get separate
            // ids.
            MenuLeft.ID = source.ID + "_contextMenuLeft";

            MenuLeft.CSS.Box.Display = BoxDisplay.None;
            MenuLeft.CSSUpdate();

            base.Add<OzGPC_ContextMenu>(MenuLeft);
        }

        protected void AddRightMenu(OzGPC source, OzGPC_ContextMenu menuRight)
        {
            source.JS.Script.InitScript(OzScriptType.OnContextMenu);
            // Returning false from the handler suppresses the browser's own context menu.
            source.JS.Script.OnContextMenu.Function = new OzJSFunction(@" OzContextMenuFunction(this.id, event, false); clientAction(this.id, 'ca=OnContextMenu'); return false;");

            MenuRight = menuRight;
            MenuRight.ID = source.ID + "_contextMenu";

            MenuRight.CSS.Box.Display = BoxDisplay.None;
            MenuRight.CSSUpdate();

            if (!base.Contains(menuRight))
            {
                base.Add<OzGPC_ContextMenu>(MenuRight);
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (MenuRight != null)
                {
                    MenuRight.Dispose();
                    MenuRight = null;
                }
                if (MenuLeft != null)
                {
                    MenuLeft.Dispose();
                    MenuLeft = null;
                }

                base.Dispose();
            }
        }
    }
}
