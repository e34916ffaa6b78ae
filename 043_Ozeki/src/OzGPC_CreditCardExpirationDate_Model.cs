/*
 * Input model for a card expiry date made of two combo boxes, a string-valued month and an
 * int-valued year, rendered inside one div that carries the model's ID and attributes.
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzGPC_CreditCardExpirationDate_Model : OzGPC_Input_Model
    {
        public OzGPC_ComboBox<string> ExpirationMonthCombo { get; set; }
        public OzGPC_ComboBox<int> ExpirationYearCombo { get; set; }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // Visits the month combo first and stops there if that returns true; the year combo is
            // visited only otherwise.
            if (base.IndexChildren(ExpirationMonthCombo, function))
            {
                return true;
            }
            return base.IndexChildren(ExpirationYearCombo, function);
        }
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder b = new StringBuilder();
            b.Append("<div id=\"").Append(ID).Append("\"");
            Append(b, Class);
            Append(b, Enabled);
            Append(b, Visibility);
            Append(b, CSS);
            Append(b, JS);
            b.Append(">");
            // The combos go inside the div after its attributes are written, month before year.
            Append(b, ExpirationMonthCombo, req);
            Append(b, ExpirationYearCombo, req);
            b.Append("</div>");

            return b.ToString();

        }
    }
}
