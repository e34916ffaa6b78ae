/*
 * Base class for a charge attached to a purchase item. It holds the owning OzPurchaseItem and runs
 * start-up at most once. It supplies empty defaults for control-table rows, tabs and dependencies,
 * which subclasses override, and keeps per-charge settings in the purchase item's ChargeData.
 * Setup must run before anything reads Currency. P must be set before Load or Save, because both
 * dereference P.ChargeData and persist through OzPurchaseItemManager.
 */
using System;
using System.Collections.Generic;
using Ozeki.Network.WebRtc;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Charge item")]
    [OzA_Icon("OzIcon_manufacturing/024-hydraulic car.svg")]
    [DataContract(Name="OzCharge",Namespace = "Ozeki")]
    public class OzCharge : OzManagedItemWithVisibleName, IDisposable
    {
        public OzPurchaseItem _p;

        public OzPurchaseItem P {
            get {
                return _p; 
                ;
            } 
            // Assigning null only clears the field. A non-null item also copies its log source and
            // then calls the PSet hook, so overrides already see P assigned.
            set {
                _p = value;
                if (value == null) return;
                M.LogSource = _p.M.LogSource;
                PSet();
            } 
        }

        protected virtual void PSet()
        {

        }

        bool _started;
        /// <summary>
        /// Start runs at most once per instance, because later calls stop at the _started guard.
        /// </summary>
        public void DoStart()
        {
            if (_started) return;
            _started = true;
            Start();
        }

        protected virtual void Start()
        {

        }

        public virtual void CUninstalled()
        {

        }

        public virtual List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            return new List<OzControlTableItem>();
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage>();
        }

        public virtual Type[] GetDependencies()
        {
            return new Type[] { };
        }

        protected override string GetName()
        {
            return OzA_NiceTypeName.GetName(GetType());
        }

        [OzA_List("Description", Type = typeof(OzGPC_Container))]

        public OzGPC Description
        {
            get
            {
                return new OzGPC_LabelShortened_ToolTip(EntityDescription.Description, 100);
            }
        }

        protected override void SafeDispose()
        {
            if (P == null)
            {
                return;
            }
            P = null;
        }

        public override string ToString()
        {
            return GetName() + (P == null ? "" : " (" + P.ToString()+")");
        }

        public virtual void GetReadyForCustomerPresentation() { }

        public virtual void GetReadyForPurchase() { }

        public virtual void CompletePurchase() { }

        public OzCurrency Currency;

        public virtual void Setup()
        {
            Currency = OzCurrencyManager.Instance.GetCurrencyByName("EUR");
        }

        private string configPrefix()
        {
            return CyneTraStrings.ToFileName(GetType().Name);
        }

        /// <summary>
        /// A missing key returns the default and also writes it back through Save, so the value is
        /// stored on first read. Keys are prefixed with the file-name form of the runtime type
        /// name, so paramName "Rate" is looked up as that prefix plus "_Rate".
        /// </summary>
        public string Load(string paramName, string defaultValue="")
        {
            string val;
            string paramName2 = configPrefix() + "_" + paramName;
            if (!P.ChargeData.TryGetValue(paramName2, out val))
            {
                val = defaultValue;
                Save(paramName, defaultValue);
            }
            return val;
        }

        public void Save(string paramName, string value)
        {
            string paramName2 = configPrefix() + "_" + paramName;
            // A null value skips the write, but the item is still passed to UpdateItem.
            if (value != null) P.ChargeData.AddOrUpdate(paramName2, value, (string key,string val)=> { return value; });
            OzPurchaseItemManager.Instance.UpdateItem(P);
        }

    }
}
