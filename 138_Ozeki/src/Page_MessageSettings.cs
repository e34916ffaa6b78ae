/*
 * A message settings page that lays out the moderation settings panel and the settings tabs side
 * by side, wrapping responsively.
 */
namespace Ozeki
{
    public class Page_MessageSettings : OzGPC_List
    {
        public Page_MessageSettings()
        {
            Orientation = OzListItemType.Horizontal;
            CSS.Box.Width = "100%";
            CSS.Box.FlexWrap = BoxFlexWrap.Wrap;
            CSSUpdate();
            IsResponsive = true;

            Add(new OzGPC_SMSWallSettings(OzAppSMSWall.SMSWallConfig.ModerationConfig));
            Add<Tabs_MessageSettings>(new Tabs_MessageSettings());
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }
}
