/*
 * Base for file manager right-click menus. It wraps one context menu and wires the source
 * component's contextmenu event to the client function OzFileContextMenuFunction with a class
 * name. On load it sends the client the names of all supported file extensions. The constants are
 * class names shared with the client scripts, which use them to decide which entries fit the
 * clicked item. Subclasses add entries through AddMenuItem, and each entry calls CallOnClick when
 * clicked.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public abstract class OzGPC_FileManagerContextMenu : OzGPC_List
    {
        public const string HideIfDriveClass = "HideIfDrive";
        public const string HideIfFolderClass = "HideIfFolder";
        public const string HideIfFileClass = "HideIfFile";
        public const string ShowIfFileSupportedClass = "ShowIfFileSupported";
        public const string HideIfRecentFileClass = "HideIfRecentFile";
        public const string ShowIfRecentFileClass = "ShowIfRecentFile";
        public const string HideIfLegoClass = "HideIfLego";
        public const string HideIfLegoDIRClass = "HideIfDirLego";

        public const string ContextFile = "OzContextFile";
        public const string ContextFolder = "OzContextFolder";
        public const string ContextDrive = "OzContextDrive";
        public const string ContextRecentFile = "OzContextRecentFile";
        public const string ContextLego = "OzContextLego";
        public const string ContextLegoDir = "OzContextLegoDir";

        protected OzGPC_ContextMenu ContextMenu;

        protected override List<OzHtmlHead> HeadElements()
        {
            var result = base.HeadElements();

            result.Add(new OzHtmlHead_Script("FileManagerContextMenu.js"));
            result.Add(new OzHtmlHead_Script("ContextMenu.js"));
            result.Add(new OzHtmlHead_CSS("ContextMenu.css"));

            return result;
        }

        public OzGPC_FileManagerContextMenu(OzGPC source, string className)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "0";

            Init(source, className);
        }

        private void Init(OzGPC source, string className)
        {
            AddClass("FileContextMenu");

            ContextMenu = new OzGPC_ContextMenu("FileMenu");
            // The menu ID is built from the source's ID, so each source gets its own menu element.
            ContextMenu.ID = source.ID + "_contextMenu";
            ContextMenu.CSS.Box.Display = BoxDisplay.Inline_Block;
            ContextMenu.CSSUpdate();

            source.JS.Script.InitScript(OzScriptType.OnContextMenu);
            // stopPropagation and return false keep the event away from parent elements and stop
            // the browser's own context menu.
            source.JS.Script.OnContextMenu.Function = new OzJSFunction("OzFileContextMenuFunction(this.id, event, '" + className + "'); event.stopPropagation(); return false;");

            Add(ContextMenu);

            // Extension names are joined with ";;", so txt and pdf become 'txt;;pdf'.
            OnLoad = "InitSupportedFileExtensions('" + string.Join(";;", GetSupportedExtensions()) + "');";
        }

        protected virtual List<string> GetSupportedExtensions()
        {
            return OzFileExtension_Manager.Instance.Select(x => x.Name).ToList();
        }

        protected OzGPC_ContextMenuItem AddMenuItem(string label, string image)
        {
            return AddMenuItem(CreateMenuItem(label, image));
        }

        protected OzGPC_ContextMenuItem AddMenuItem(OzGPC gpc)
        {
            var item = ContextMenu.AddMenuItem(gpc);
            item.JS.Script.OnClick.Function.Custom = "CallOnClick(this);";
            item.JS.Script.OnClick.Function.SendDefault = true;
            return item;
        }

        private OzGPC CreateMenuItem(string label, string imageSrc)
        {
            // Each entry is a row made of an image container, left empty when no image is given,
            // followed by the label.
            var row = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
            row.AddClass("FileContextMenuItem");

            var imgContainer = new OzGPC_Container();
            if (!string.IsNullOrEmpty(imageSrc))
            {
                imgContainer.Content = new OzGPC_Image(imageSrc);
            }
            row.Add(imgContainer);

            row.Add_Label(label, "auto", "auto");

            return row;
        }
    }
}
