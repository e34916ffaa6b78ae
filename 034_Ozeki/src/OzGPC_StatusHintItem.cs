/*
 * Clickable entry in the status hint popup: a title row with an optional icon and the main text,
 * with the sub text below. A click raises OnHintItemSelected carrying this item's hint.
 */
using System;

namespace Ozeki
{
    public class OzGPC_StatusHintItem : OzGPC_List
    {
        public OzTrayStatusHint StatusHint;

        public event EventHandler<OzAjaxUpdateArgsWithTrayStatusHint> OnHintItemSelected;

        public OzGPC_StatusHintItem(OzTrayStatusHint msg)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            StatusHint = msg;
            AddClass("StatusHintItem");

            OzGPC_List title = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            title.AddClass("StatusHintItemTitle");

            // A null or empty icon, as the one- and two-argument hint constructors give, leaves
            // the title with only the text.
            if (!string.IsNullOrEmpty(msg.Icon))
            {
                OzGPC_Image icon = new OzGPC_Image(StatusHint.Icon);
                icon.AddClass("StatusHintIcon");
                title.Add(icon);
            }

            OzGPC_Label mainText = new OzGPC_Label(StatusHint.Text);
            mainText.AddClass("StatusHintItemMainText");
            title.Add(mainText);

            OzGPC_Label subText = new OzGPC_Label(StatusHint.SubText);

            Add(title, "100%", "auto");
            Add(subText, "100%", "auto");
            JS.Script.InitScript(OzScriptType.Clickable, null);
        }

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            OzEventPropagation propagation = base.CallOnClick(e);
            // When base handling kills propagation, the selection is not raised and the popup
            // stays open.
            if (propagation == OzEventPropagation.Kill)
                return propagation;

            OnHintItemSelected.Raise(this, new OzAjaxUpdateArgsWithTrayStatusHint(e, StatusHint), null);
            return propagation;
        }
    }
}
