/*
 * One clickable entry in a status hint popup. It has a horizontal title row with an optional icon
 * and the main text, and a sub-text label below. A click raises OnHintItemSelected carrying the
 * AJAX arguments and the OzTrayStatusHint the entry was built from.
 */
namespace Ozeki
{
    public class OzGPC_StatusHintItem : OzGPC_List
    {
        #region Fields

        public OzTrayStatusHint StatusHint;

        public event System.EventHandler<OzAjaxUpdateArgsWithTrayStatusHint> OnHintItemSelected;
        #endregion

        public OzGPC_StatusHintItem(OzTrayStatusHint msg)
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";
            StatusHint = msg;
            AddClass("StatusHintItem");

            var title = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px"
            };
            title.AddClass("StatusHintItemTitle");

            // An empty or null Icon adds no image; the one- and two-argument OzTrayStatusHint
            // constructors set Icon to "".
            if (!string.IsNullOrEmpty(msg.Icon))
            {
                var imgIcon = new OzGPC_Image(StatusHint.Icon);
                imgIcon.AddClass("StatusHintIcon");
                title.Add(imgIcon);
            }

            var mainMessage = new OzGPC_Label(StatusHint.Text);
            mainMessage.AddClass("StatusHintItemMainText");
            title.Add(mainMessage);

            var subMessage = new OzGPC_Label(StatusHint.SubText) { };

            Add(title, "100%", "auto");
            Add(subMessage, "100%", "auto");
            JS.Script.InitScript(OzScriptType.OnClick);
        }

        /// <summary>
        /// OnHintItemSelected is raised only when base handling does not return Kill. The base
        /// result is passed through either way.
        /// </summary>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            var baseResult = base.CallOnClick(e);
            if (baseResult == OzEventPropagation.Kill)
            {
                return baseResult;
            }

            OnHintItemSelected.Raise(this, new OzAjaxUpdateArgsWithTrayStatusHint(e, StatusHint));

            return baseResult;
        }
    }
}
