/*
 * Builds the main label page: a vertical list with zero item spacing that holds the admin control
 * of OzConfigManager_WhiteLabel.
 */
namespace Ozeki
{
    class Page_WhiteLabel_Main : OzGPC_List
    {
        public Page_WhiteLabel_Main()
        {
            base.ItemDistance = "0";
            base.Orientation = OzListItemType.Vertical;
            
            OzGPC config = OzConfigManager_WhiteLabel.Instance.Admin();
            base.Add( config );
        }
    }
}
