/*
 * One-time purchase charge that gives administrators a single control-table row in the
 * "Connection" section, showing the currency and Cost.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Purchase price",ShortName = "Purchase")]
    [OzA_Icon("OzIcon_Essentials/stopwatch-4.svg")]
    [OzA_Description("The initial purchase price of the product.")]
    [DataContract(Name ="OzCharge_PurchasePrice",Namespace = "Ozeki")]
    public class OzCharge_PurchasePrice : OzCharge
    {
        public double Cost = 0;

    

        public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            List<OzControlTableItem> r2 = new List<OzControlTableItem>();
            // Only administrators get the row, and everyone else gets an empty list.
            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
            {
                r2.Add(GetPrice());
            }

            return r2;
        }

        private OzControlTableItem GetPrice()
        {
            OzControlTableItem r = new OzControlTableItem();
            r.Section = "Connection";
            r.Name = "Cost";
            r.Label = new OzGPC_Label("Cost:");
            r.Label.Class = "ControlTableItemLabel";

            // This needs Currency from Setup. With EUR and Cost 120 the label reads "EUR 120",
            // formatted in the current culture.
            OzGPC_Label l = new OzGPC_Label(Currency.Name+" "+Cost.ToString());
            l.CSS.Text.FontSize = "12px";
            l.CSSUpdate();

            
            string helpText = "This is the initial purchase price you have to pay for a sepcific product.";            
            // The label becomes the visible part of a pop-up list that carries the help text.
            r.Content = new OzGPC_PopUpList(l, helpText );

            return r;
        }

        public override Type[] GetDependencies()
        {
            // No other charge types are required.
            return new Type[] { };
        }        
    }
}
