/*
 * Lists the OzBackgroundManager singleton's backgrounds in a horizontal layout, logging under the
 * SMS wall app's source.
 */
namespace Ozeki
{
    public class OzGPC_BackgroundManager : OzGPC_ItemManager<OzBackground>
    {
        #region Constructor

        public OzGPC_BackgroundManager()
            : base(OzBackgroundManager.Instance)
        {
            this.GWF.ChangeOrientation(OzListItemType.Horizontal);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
        #endregion Constructor
    }
}
