/*
 * Builds the per-app labels page: a vertical list with zero item spacing that holds the admin
 * control of OzConfigManager_WhiteLabelApps.
 */
namespace Ozeki
{
    class Page_WhiteLabel_Apps : OzGPC_List
    {
        public Page_WhiteLabel_Apps()
        {
            base.ItemDistance = "0";
            base.Orientation = OzListItemType.Vertical;
            
            OzGPC config = OzConfigManager_WhiteLabelApps.Instance.Admin();
            base.Add( config );
            
        }
    }
}
