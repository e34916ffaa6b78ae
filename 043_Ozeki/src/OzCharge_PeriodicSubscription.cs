/*
 * Subscription charge that gives administrators one control-table row showing its cost per period,
 * built from Currency, Cost and PeriodName. Other users get an empty list.
 */
using Ozeki.Libs.NewtonsoftJson;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Subscription price",ShortName ="Subscription")]
    [OzA_Icon("OzIcon_Essentials/stopwatch-4.svg")]
    [OzA_Description("The periodic subscription fee of the product.")]
    [DataContract(Name ="OzCharge_PeriodicSubscription",Namespace = "Ozeki")]
    public class OzCharge_PeriodicSubscription : OzCharge
    {
        public double Cost = 0;
        public TimeSpan ServiePeriod;
        public string PeriodName;

        public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            List<OzControlTableItem> r2 = new List<OzControlTableItem>();
            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
            {
                r2.Add(GetPrice());
            }
             
            return r2;
        }

        private OzControlTableItem GetPrice()
        {
            OzControlTableItem r = new OzControlTableItem();
            r.Section = "Charges";
            r.Name = "Period";
            r.Label = new OzGPC_Label("Period:");
            r.Label.Class = "ControlTableItemLabel";
            
            // This reads Currency, so Setup must have run first. With EUR, Cost 9.5 and PeriodName
            // "month", the text is "EUR 9.5 / month", and Cost is formatted in the current
            // culture.
            OzGPC_Label l = new OzGPC_Label(Currency.Name+" "+ Cost.ToString() + " / " + PeriodName);
            // Calling CSSUpdate after setting the font size applies the change to the label.
            l.CSS.Text.FontSize = "12px";
            l.CSSUpdate();

            
            
            string helpText = "This subscription fee you have to pay for this product.";
            // The help text is shown through the pop-up list that wraps the label.
            r.Content = new OzGPC_PopUpList(l,helpText);

            return r;
        }

        public override Type[] GetDependencies()
        {
            return new Type[] { };
        }
             
    }
}
