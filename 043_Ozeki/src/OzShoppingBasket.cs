/*
 * Holds the product being bought, the chosen variant and a list of extra variants, and computes
 * their combined price. Changes to the variant or the extras raise OnBasketChanged, which the
 * pay-now page uses to redraw the price. The extras list is guarded by locking on itself, and
 * readers get copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    [OzA_NiceTypeName("Basket")]
    [OzA_Icon("addbutton.svg")]
    [OzA_FormHeader(DescriptionTitle = "Basket", DescriptionLabel = "This is a shopping basket.")]
    [System.Runtime.Serialization.DataContract(Name = "OzShoppingBasket", Namespace = "Ozeki")]
    public class OzShoppingBasket
    {
        public OzProductInfoForSale Product;


        private OzProductVariant _selectedVariant;
        public OzProductVariant SelectedVariant
        {
            get
            {
                return _selectedVariant;
            }
            set
            {
                // Assigning the current variant again raises no event.
                if (_selectedVariant == value) return;
                _selectedVariant = value;
                CallOnBasketChanged();
            }
        }

        private List<OzProductVariant> _extras;
        public List<OzProductVariant> Extras
        {
            get
            {
                lock (_extras)
                {
                    // Returns a copy taken under the lock, so callers can iterate while others add
                    // or remove.
                    return _extras.ToList();
                }
            }
        }

        public OzShoppingBasket() : base()
        {
            _extras = new List<OzProductVariant>();
        }
        public void AddExtra(OzProductVariant variant)
        {
            lock (_extras)
            {
                // Duplicates are ignored and raise no event; the event fires only after the lock
                // is released.
                if (_extras.Contains(variant))
                {
                    return;
                }
                _extras.Add(variant);
            }
            CallOnBasketChanged();
        }
        public void RemoveExtra(OzProductVariant variant)
        {
            lock (_extras)
            {
                if (!_extras.Contains(variant))
                {
                    return;
                }
                _extras.Remove(variant);
            }
            CallOnBasketChanged();
        }
        public void ClearExtras()
        {
            // Unlike AddExtra and RemoveExtra, clearing does not call CallOnBasketChanged.
            lock (_extras)
            {
                _extras.Clear();
            }
        }

        public string getProductLabelHTML()
        {
            StringBuilder sb = new StringBuilder();
            // SelectedVariant must be set before this is called, as its Title is read without a
            // null check.
            sb.AppendLine("<B>" + SelectedVariant.Title + "</B><BR>");
            lock (_extras)
            {
                // Iterates the Extras copy; taking the lock again inside the getter is allowed,
                // because this thread already holds it.
                foreach (OzProductVariant extra in Extras)
                {
                    sb.AppendLine(extra.Title + "<BR>");
                }
            }
            return sb.ToString();
        }

        public OzGPC getTotalPrice()
        {
            string currency = SelectedVariant.PriceLabel;
            List<string> title = new List<string>();
            title.Add(SelectedVariant.Title);
            double price = SelectedVariant.PriceValue;
            string unit = SelectedVariant.PriceUnit;

            lock (_extras)
            {
                // A mismatching PriceLabel turns the label into "Selected products", and a
                // mismatching PriceUnit sets the unit to null. Example: a variant at 10 labelled
                // EUR per month plus an extra at 5 labelled EUR per year gives 15, EUR and a null
                // unit.
                foreach (OzProductVariant extra in _extras)
                {
                    title.Add(extra.Title);
                    if (extra.PriceLabel != currency)
                    {
                        currency = "Selected products";
                    }
                    if (extra.PriceUnit != unit)
                    {
                        unit = null;
                    }
                    price += extra.PriceValue;
                }
            }
            return new OzGPC_PriceLabel(currency, SelectedVariant.PriceCurrency, price, unit, title);
        }

        public double PriceValue()
        {
            // Adds up the same prices as getTotalPrice but returns only the number.
            double price = SelectedVariant.PriceValue;
            string unit = SelectedVariant.PriceUnit;

            lock (_extras)
            {
                foreach (OzProductVariant extra in _extras)
                {
                    if (extra.PriceUnit != unit)
                    {
                        unit = null;
                    }
                    price += extra.PriceValue;
                }
            }
            return price;
        }

        #region event
        public event EventHandler OnBasketChanged;
        public void CallOnBasketChanged()
        {
            OnBasketChanged.Raise(this, new EventArgs());
        }
        #endregion
    }
}
