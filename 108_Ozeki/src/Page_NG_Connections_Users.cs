namespace Ozeki
{
    /// <summary>
    /// The users and applications panel of the connections navigation page, beside the service
    /// providers panel: lists the installed SMS users and applications, leaving out the catch-all
    /// user.
    /// </summary>
    [OzA_Icon("databases_top_menu.svg")]
    [OzA_NiceTypeName("Users and applications")]
    [OzA_Description("Users and applications send and receive messages through the service provider connections.")]
    public class Page_NG_Connections_Users : OzGPC_BluePanel
    {
        public Page_NG_Connections_Users()
        {
            var grid = OzConnectionManager.Instance.Admin(OzAdminType.Grid, x => x is IOzSMSApplication && !(x is OzC_AnySMSUser)) as OzGPC_Grid<OzC>;
            grid.AddClass("BlueGrid");
            (grid.Display.Title as OzGPC_Label).Text = "Users and applications";
            Add(grid);
        }
    }
}
