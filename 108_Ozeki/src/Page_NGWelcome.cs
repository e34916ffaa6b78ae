/*
 * Builds the welcome page as a vertical stack, with a horizontal row of three equal columns of
 * front menu groups above a circle toolbar. Each section sets a title colour for its groups and an
 * item colour for their entries. Groups go into columns in the order added: SMS, address book and
 * authentication first; devices, services, service provision and routing second; users,
 * applications and system third. Each menu item carries a link, an icon file, a caption, a short
 * description and a colour.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class Page_NGWelcome : OzGPC_List
    {
        public Page_NGWelcome()
        {
            // Vertical orientation places the row of columns above the toolbar.
            Orientation = OzListItemType.Vertical;
            CSS.Box.Width = "100%";
            CSSUpdate();

            OzGPC_List hor = new OzGPC_List();
            hor.Orientation = OzListItemType.Horizontal;
            // The row is added with calc(100% - 170px) and the toolbar with 170px, so the two
            // values add up to 100%, and changing one means changing the other.
            Add(hor, "calc(100% - 170px)", "auto");

            // Each column has 10px padding and 30px between its groups, and at 33% each, the three
            // columns leave 1% of the row unused.
            OzGPC_List colA = new OzGPC_List() { ItemDistance = "30px" };
            colA.CSS.Box.Padding = "10px";
            colA.CSSUpdate();
            hor.Add(colA, "33%", "auto");

            OzGPC_List colB = new OzGPC_List() { ItemDistance = "30px" };
            colB.CSS.Box.Padding = "10px";
            colB.CSSUpdate();
            hor.Add(colB, "33%", "auto");

            OzGPC_List colC = new OzGPC_List() { ItemDistance = "30px" };
            colC.CSS.Box.Padding = "10px";
            colC.CSSUpdate();
            hor.Add(colC, "33%", "auto");
            
            // The toolbar gets a 10px top margin to keep it apart from the columns above.
            OzGPC_CircleToolbarNG CircleToolbar = new OzGPC_CircleToolbarNG();
            CircleToolbar.CSS.Box.MarginTop = "10px";
            CircleToolbar.CSSUpdate();
            Add(CircleToolbar, "170px", "auto");

            // The SMS and address book groups share a grey title colour and a darker item colour.
            string colorAccountingTitle = "#606060";
            string colorAccounting = "#303030";

            OzGPC_FrontMenuGroup g1 = new OzGPC_FrontMenuGroup("SMS", colorAccountingTitle);
            // Item arguments are, in order: link, icon file, caption, description and colour.
            g1.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "mobile.svg", "Mobile network connections", "Setup wireless or IP SMS connections", colorAccounting));
            g1.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "inbox.png", "SMS applications", "Send and receive text messages automatically", colorAccounting));
            g1.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "bulksms.png", "SMS users", "Create user accounts for SMS messaging", colorAccounting));
            // Within a column, groups appear in the order they are added.
            colA.Add(g1);

            OzGPC_FrontMenuGroup g2 = new OzGPC_FrontMenuGroup("Addressbook", colorAccountingTitle);
            g2.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "contact.png", "New contact", "Add a conact to your addressbook", colorAccounting));
            g2.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "managecontacts.png", "Manage contacts", "Manage your addressbook", colorAccounting));
            g2.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "contacts.png", "Contact lists", "Setup balck and white lists", colorAccounting));
            colA.Add(g2);

            // The authentication group is its own class with built-in title and item colours, so
            // it does not use the colours defined here.
            colA.Add(new OzGPC_NGR_Authentication());

            // Devices, services, service provision and routing share a dark blue title colour and
            // a darker navy item colour.
            string colorGatewayTitle = "#070d8b";
            string colorConnectivity = "#03255e";

            OzGPC_FrontMenuGroup g3 = new OzGPC_FrontMenuGroup("Devices", colorGatewayTitle);
            g3.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "modem.png", "GSM Modem", "Connect an SMS Modem using a data cable", colorConnectivity));
            g3.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "android.png", "Android phone", "Connect and Android mobile through Wifi", colorConnectivity));
            g3.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "hardwarelist.png", "List SMS devices", "Connect and Android mobile through Wifi", colorConnectivity));
            // Devices is the first group in the second column, followed by services, service
            // provision and routing.
            colB.Add(g3);

            OzGPC_FrontMenuGroup g4 = new OzGPC_FrontMenuGroup("Services", colorGatewayTitle);
            g4.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "smsprovider.png", "Connect to SMPP service", "Install an SMPP SMS service provider connection", colorConnectivity));
            g4.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "smsprovider.png", "Connect to HTTP SMS service", "Install a HTTP(S) SMS service provider connection", colorConnectivity));
            g4.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "smsprovider.png", "Connect to UCP/EMI service", "Install an UCP/EMI SMS service providerconnection", colorConnectivity));
            g4.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "smsproviderlist.png", "List SMS services", "Your SMS service provider connections", colorConnectivity));
            colB.Add(g4);

            OzGPC_FrontMenuGroup g5 = new OzGPC_FrontMenuGroup("Provide SMS service", colorGatewayTitle);
            g5.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "smsservice.png", "Provide SMPP service", "Provide SMPP SMS service to your customers", colorConnectivity));
            g5.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "smsservice.png", "Provide HTTP SMS service", "Provide HTTP SMS service to your customers", colorConnectivity));
            colB.Add(g5);

            OzGPC_FrontMenuGroup g6 = new OzGPC_FrontMenuGroup("Routing", colorGatewayTitle);
            g6.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "routing.png", "Add new route", "Create a new SMS route", colorConnectivity));
            g6.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "listroutes.png", "List routes", "View or edit your SMS routing table", colorConnectivity));
            colB.Add(g6);

            // Users and applications use the same green for both titles and items.
            string colorUsersAppsTitle = "#307030";
            string colorUsersApps = "#307030";

            OzGPC_FrontMenuGroup g7 = new OzGPC_FrontMenuGroup("Users", colorUsersAppsTitle);
            g7.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "user.png", "New user", "Create new user account", colorUsersApps));
            g7.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "list_users.png", "List users", "List existing user accounts", colorUsersApps));
            // Users is the first group in the third column, followed by applications and system.
            colC.Add(g7);

            OzGPC_FrontMenuGroup g8 = new OzGPC_FrontMenuGroup("Applications", colorUsersAppsTitle);
            g8.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "database.png", "Database", "Send/receive SMS From SQL", colorUsersApps));
            g8.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "files.png", "SMS from files", "Send/receive SMS From Txt Files", colorUsersApps));
            g8.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "excel.png", "SMS from Excel", "Send SMS from MS Excel", colorUsersApps));
            g8.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "projector.png", "SMS Wall", "Display messages on projektor or LCD TV", colorUsersApps));
            g8.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "list_apps.png", "List applications", "List your configured SMS applications", colorUsersApps));
            colC.Add(g8);

            // The system group uses near-black titles with grey items.
            string colorSystemTitle = "#101010";
            string colorSystem = "#303030";
             
            OzGPC_FrontMenuGroup g9 = new OzGPC_FrontMenuGroup("System", colorSystemTitle);
            // Spaces in these page names are written as + in the query value, as in form-encoded
            // URLs.
            g9.Group.Add(new OzGPC_FrontMenuItem("/?a=Product+activation", "license.png", "License", "Purchase or upgrade your license", colorSystem));
            g9.Group.Add(new OzGPC_FrontMenuItem("/?a=System+performance", "chart.png", "Performance", "View statistics and performance", colorSystem));
            g9.Group.Add(new OzGPC_FrontMenuItem("/?a=System+information", "pie.png", "System information", "View available system resources", colorSystem));
            g9.Group.Add(new OzGPC_FrontMenuItem("/?a=New+message", "ssl.png", "SSL certificates", "Create or upload SSL certificates", colorSystem));
            colC.Add(g9);

        }
    }
}
