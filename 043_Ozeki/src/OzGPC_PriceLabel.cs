using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A price as a card shows it: its label, then the value with its currency and, if any, the
    /// unit it is paid per (e.g. "Price: 10 EUR / month"); the titles it is the price of under it.
    /// </summary>
    public class OzGPC_PriceLabel : OzGPC_List
    {
        public OzGPC_PriceLabel(string label, string currency, double value, string unit, List<string> title)
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px;";
            if (!string.IsNullOrEmpty(label)) Add(new OzGPC_Label(label));
            Add(new OzGPC_Label(value + " " + currency + (string.IsNullOrEmpty(unit) ? "" : " / " + unit), true));
            if (title != null && title.Count > 1) Add(new OzGPC_Label("(" + string.Join(" + ", title) + ")"));
        }

        public OzGPC_PriceLabel(OzProductVariant variant)
            : this(variant.PriceLabel, variant.PriceCurrency, variant.PriceValue, variant.PriceUnit, null)
        {
        }
    }
}
