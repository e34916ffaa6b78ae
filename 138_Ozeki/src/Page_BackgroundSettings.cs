namespace Ozeki
{
    /// <summary>
    /// Display settings page: the display config form comes first, then the background image list
    /// in a container that fills the remaining space.
    /// </summary>
    public class Page_BackgroundSettings : OzGPC_List
    {
        #region Constructor

        /// <summary>
        /// Constructor of the page.
        /// </summary>
        public Page_BackgroundSettings()
            : base()
        {
            this.Orientation = OzListItemType.Vertical;//Elements will be located next to each other.
            this.ItemDistance = "15px";
            this.CSS.Box.Width = "100%";//Like in HTML - width: 100%
            this.CSS.Box.FlexWrap = BoxFlexWrap.Wrap;//It will be displayed in a horizontal way until there is any free place.
            this.CSSUpdate();
            // Edits OzAppSMSWall.SMSWallConfig.DisplayConfig directly; saving goes through the
            // root config in OzGPC_SMSWallSettings.
            OzGPC_SMSWallSettings SMSWallSettings = new OzGPC_SMSWallSettings(OzAppSMSWall.SMSWallConfig.DisplayConfig);
            Add<OzGPC_SMSWallSettings>(SMSWallSettings);
            OzGPC_BackgroundManager backgroundManager = new OzGPC_BackgroundManager();
            OzGPC_Container backgroundManagerContainer = new OzGPC_Container(backgroundManager);
            backgroundManagerContainer.Class = "table-responsive";//Make the table responisve.
            // Caps the background list container at 780px tall.
            backgroundManagerContainer.CSS.Box.MaxHeight = "780px";
            backgroundManagerContainer.CSS.Box.Flex = "1 1 auto";//It will occupy all the remaining space.
            backgroundManagerContainer.CSS.Box.PaddingTop = "15px";//Distance to the SMSWallSettings
            backgroundManagerContainer.CSSUpdate();
            Add<OzGPC_Container>(backgroundManagerContainer);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
       #endregion
    }

}
