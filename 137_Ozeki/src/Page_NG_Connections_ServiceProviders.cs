/*
 * Panel that lists, in a grid styled BlueGrid, the connections implementing IOzSMSNetConnection,
 * excluding the Any-Modbus wildcard.
 */
namespace Ozeki
{
    [OzA_Icon("services_icon.svg")]
    [OzA_NiceTypeName("SMS service providers")]
    [OzA_Description("SMS service provider connections allow you to connect your system to the mobile network in order to be able to send and receive text messages.")]
    public class Page_NG_Connections_ServiceProviders : OzGPC_BluePanel
    {

        public Page_NG_Connections_ServiceProviders():base()
        {
            OzConnectionManager cm = OzConnectionManager.Instance;
            // The code relies on Admin returning an OzGPC_Grid<OzC> whose title is a label.
            // Otherwise l or the title cast is null, and the next lines throw.
            var l = cm.Admin(OzAdminType.View, x => x is IOzSMSNetConnection && !(x is OzC_AnyModbusConnection)) as OzGPC_Grid<OzC>;
            l.AddClass("BlueGrid");
            (l.Display.Title as OzGPC_Label).Text = "SMS service providers";
            Add(l);

        }


    }
}
