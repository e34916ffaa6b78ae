/*
 * Builds a horizontal customer panel in the constructor: a title line with the customer name and
 * ID, then contact info, addresses and tags, each created with owner type ID "1" and the
 * customer's ID.
 */
namespace Ozeki
{
    public class OzGPC_CustomerContactTable : OzGPC_List
    {
        OzCustomer _customer;
        public OzGPC_CustomerContactTable(OzCustomer customer)
        {
            _customer = customer;

            setup();
            this.Add(createTitleLine());
            this.Add<OzGPC_ContactInfoTable>(new OzGPC_ContactInfoTable("1", _customer.ID));
            // The address and tag components fill themselves in their own IndexB, not here.
            this.Add<OzGPC_AddressList>(new OzGPC_AddressList("1", _customer.ID));
            this.Add<OzGPC_EntityTagTable>(new OzGPC_EntityTagTable("1", _customer.ID));
        }

        private void setup()
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "5px";
            this.CSS.Background.ColorStr = "#ECEEFF";
            this.CSS.Border.Border = "1px solid #cecece";
            this.CSS.Box.Width = "300px";
            this.CSSUpdate();
        }

        private OzGPC createTitleLine()
        {
            // Name "N" and ID "7" give the title "N [7]".
            OzGPC gpc = new OzGPC_Label(_customer.Name + " [" + _customer.ID + "]");
            gpc.CSS.Text.FontWeight = OzFontWeight.Bold;
            gpc.CSS.Text.FontSize = "20px";
            gpc.CSS.Background.ColorStr = "#c4d1ff";
            gpc.CSS.Box.Width = "100%";
            gpc.CSSUpdate();
            return gpc;
        }
    }
}
