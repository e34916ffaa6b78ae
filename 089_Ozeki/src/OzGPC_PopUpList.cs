namespace Ozeki
{
    /// <summary>
    /// Popup list Gpc class
    /// </summary>
    public class OzGPC_PopUpList : OzGPC_List
    {
        /// <summary>
        /// Popup list class constructor
        /// </summary>
        /// <param name="label">ozgpc</param>
        /// <param name="popupMessage">message</param>
        public OzGPC_PopUpList(OzGPC label, string popupMessage)
        {
            // Puts the label and its help icon side by side, centred vertically, 8px apart.
            this.Orientation = OzListItemType.Vertical;
            this.ItemDistance = "8px";
            this.CSS.Box.AlignItems = BoxAlignItems.Center;
            this.CSSUpdate();
            OzGPC_PopUpDesc popupDesc = new OzGPC_PopUpDesc(popupMessage);

            base.AddItems(new OzGPC[] { label, popupDesc });
        }
    }
}
