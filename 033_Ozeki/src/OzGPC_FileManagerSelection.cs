/*
 * Builds the three toolbar buttons of the file grid: select all, select none and invert selection.
 * Each button is a horizontal list of a 20px image and a label, with a tooltip that shows a title
 * above a description. The subclasses only choose the image, label and tooltip text.
 * OzGPC_FileGrid.InitSelection attaches their click handlers and controls whether they are shown.
 */
using Ozeki.Base;
using System.Collections.Generic;


namespace Ozeki
{
    public abstract class OzGPC_FileManagerSelection : OzGPC_List
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();
            elements.Add(new OzHtmlHead_CSS("FileManagerGrid.css"));
            elements.Add(new OzHtmlHead_Script("FileManagerGrid.js"));
            return elements;
        }


        /// <summary>
        /// File manager button containing an image and a text.
        /// </summary>
        public OzGPC_FileManagerSelection(string imagePath, string text)
        {
            // Sets up a mouse-over script, and the button's ID is passed to the client
            // FileManagerSelectionToolTipOnload script when it loads.
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";
            OzGPC_Image image = new OzGPC_Image(imagePath);
            image.CSS.Box.Width = "20px";
            image.CSS.Box.Height = "20px";
            image.CSSUpdate();
            OzGPC_Label label = new OzGPC_Label(text);
            label.CSS.Box.Margin = "auto 5px";
            label.CSSUpdate();

            JS.Script.InitScript(OzScriptType.OnMouseOver);
            AddClass("FileManagerSelection");
            AddItems(new OzGPC[] { image, label});

            OnLoad = $"FileManagerSelectionToolTipOnload('{ID}')";

        }

        /// <summary>
        /// Builds the tooltip as a list holding the title label and then the text label, 8px apart,
        /// and attaches it through OzGPCEx_ToolTip.
        /// </summary>
        protected void AddCustomToolTip(string text, string title)
        {
            OzGPC_Label titleLabel = new OzGPC_Label(title, true);
            titleLabel.CSS.Box.MarginTop = "-5px";
            titleLabel.CSSUpdate();
            OzGPC_Label textLabel = new OzGPC_Label(text);
            textLabel.CSS.Box.Margin = "10px auto auto 8px";
            textLabel.CSSUpdate();
            OzGPC_List list = new OzGPC_List();
            list.ItemDistance = "8px";
            list.AddItems(new OzGPC[] { titleLabel, textLabel });
            OzGPCEx_ToolTip.AddToolTip(this, list);
        }
    }



    /// <summary>
    /// Each subclass passes its own image, label and tooltip text to the base constructor.
    /// </summary>
    public class OzGPC_FileManagerSelectAll : OzGPC_FileManagerSelection
    {
        public OzGPC_FileManagerSelectAll() : base("OzSelectAll.svg", "Select all")
        {
            AddCustomToolTip("Select all items in this view.", "Select all");
        }
    }

    public class OzGPC_FileManagerSelectNone : OzGPC_FileManagerSelection
    {
        public OzGPC_FileManagerSelectNone() : base("OzSelectNone.svg", "Select none")
        {
            AddCustomToolTip("Clear all your selections.", "Select none");
        }
    }

    public class OzGPC_FileManagerSelectInvert : OzGPC_FileManagerSelection
    {
        public OzGPC_FileManagerSelectInvert() : base("OzInvertSelection.svg", "Invert selection")
        {
            AddCustomToolTip("Revers the current selection.", "Invert selection");
        }
    }
}
