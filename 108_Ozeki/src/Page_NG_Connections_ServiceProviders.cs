/*
 * Panel that shows the connection manager's admin grid, limited to SMS network connections other
 * than OzC_AnySMSServiceProvider. The as-casts expect an OzGPC_Grid<OzC> with a label title; any
 * other result throws a null reference.
 */
namespace Ozeki
{
    [OzA_Icon("services_icon.svg")]
    [OzA_NiceTypeName("SMS service providers")]
    [OzA_Description("SMS service provider connections allow you to connect your system to the mobile network in order to be able to send and receive text messages.")]
    public class Page_NG_Connections_ServiceProviders : OzGPC_BluePanel
    {
        public Page_NG_Connections_ServiceProviders()            
        {
            var grid = OzConnectionManager.Instance.Admin(OzAdminType.Grid, x => x is IOzSMSNetConnection && !(x is OzC_AnySMSServiceProvider)) as OzGPC_Grid<OzC>;
            grid.AddClass("BlueGrid");
            (grid.Display.Title as OzGPC_Label).Text = "SMS service providers";
            Add(grid);
        }
    }
}
