/*
 * Builds a fixed-width, bordered business card for a person, all in the constructor: a bold name
 * label followed by a contact info table created with type ID "2" and the person's ID.
 */
namespace Ozeki
{
    public class OzGPC_BusinessCard : OzGPC_List
    {
        OzPerson _person;
        public OzGPC_BusinessCard(OzPerson person)
        {
            _person = person;
            setup();
            this.Add(createNameLabel());
            // This is the same argument pair the customer table passes, where it uses "1" with a
            // customer ID.
            OzGPC_ContactInfoTable cis = new OzGPC_ContactInfoTable("2", person.ID);
            this.Add<OzGPC_ContactInfoTable>(cis);
        }

        private void setup()
        {
            this.CSS.Box.Width = "300px";
            this.ItemDistance = "3px";
            this.CSS.Box.Padding = "5px";
            this.CSS.Box.Margin = "5px";
            this.CSS.Border.Border = "1px solid #303060";
            this.CSS.Border.Radius = "10px";
            this.CSS.Background.ColorStr = "#fafcd9";
            this.CSSUpdate();
        }

        OzGPC createNameLabel()
        {
            // Uses the name the person has at construction time.
            OzGPC gpc = new OzGPC_Label(_person.Name);
            gpc.CSS.Text.FontWeight = OzFontWeight.Bold;
            gpc.CSS.Text.FontSize = "16px";
            gpc.CSSUpdate();
            return gpc;
        }
    }
}
