/*
 * Builds one titled section of a two-column label/value table for a managed item and keeps each
 * value cell live. AddValueRow reads a property from the item, or from the power that declares it,
 * turns the value into a component, and records the cell under the attribute's name. When the item
 * raises OnPropertyChanged for a recorded name, the handler re-reads the value and replaces that
 * cell's content. Dispose unsubscribes first, then releases the entries, title and table, so late
 * events find the entries null and return.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;

namespace Ozeki
{
    public class OzGPC_ControlTableSection : OzGPC_List
    {
        /// <summary>
        /// Maps the key a.Name ?? a.Label ?? "" to the cell, property and attribute that
        /// AddValueRow recorded; event names are looked up against it.
        /// </summary>
        private ConcurrentDictionary<String, OzControlTableEntry> _controlTableEntries;

        private OzManagedItem _managedItem;

        public OzGPC_SectionSubTitle Section { get; private set; }
        public OzGPC_Table Table { get; private set; }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();

            headElements.Add(new OzHtmlHead_CSS("ControlTable.css"));

            return headElements;
        }

        /// <summary>
        /// The title comes first at full width and the ControlTable-classed table follows with no
        /// spacing; both are exposed through properties so callers can add rows.
        /// </summary>
        public OzGPC_ControlTableSection()
        {
            ItemDistance = "0";

            Section = new OzGPC_SectionSubTitle();
            Add(Section, "100%");

            Table = new OzGPC_Table();
            Table.AddClass("ControlTable");
            Add<OzGPC_Table>(Table);

            _controlTableEntries = new ConcurrentDictionary<String, OzControlTableEntry>();
        }

        /// <summary>
        /// Only this constructor subscribes to property changes; a section built without an item
        /// cannot refresh cells and has no owner to read properties from.
        /// </summary>
        public OzGPC_ControlTableSection(OzManagedItem managedItem)
            : this()
        {
            _managedItem = managedItem;
            _managedItem.OnPropertyChanged += _managedItem_OnPropertyChanged;
        }

        private void _managedItem_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            if (_controlTableEntries == null) // instance disposed
                return;

            OzControlTableEntry controlTableEntry;

            if (!_controlTableEntries.TryGetValue(e.Property, out controlTableEntry)) // it is not a control table entry
                return;

            // A cell whose content was already cleared is skipped rather than rebuilt.
            if (controlTableEntry.TD == null || controlTableEntry.TD.Element == null)
                return;

            // The lock serializes replacing the cell content with Dispose, which takes the same
            // lock.
            lock (SYNC)
            {
                OzA_Details_ControlTable a = controlTableEntry.A;
                OzPropertyDesc prop = controlTableEntry.Prop;

                // Reads from the same owner, the item or one of its powers, that AddValueRow
                // read the initial value from.
                object value = prop.GetValue(GetPropertyOwner(prop));

                // The old content is disposed before its replacement is built through the same
                // GetGPC path, so the popup wrapper and type conversion match the first render.
                controlTableEntry.TD.Element.Dispose();
                controlTableEntry.TD.Element = null;

                controlTableEntry.TD.Element = GetGPC(value, a);

                controlTableEntry.TD.Refresh();
            }
        }

        public void SetSectionTitle(string sectionTitle)
        {
            var title = new OzGPC_Label(sectionTitle);

            title.CSS.Text.FontSize = "16px";

            Section.Title = title;
        }

        /// <summary>
        /// A title row is one cell spanning both columns, styled with the ControlTableTitle class.
        /// </summary>
        public void AddTitleRow(string titleName)
        {
            Table.AddRow();

            OzGPC_TableData valueTD = Table.AddItem(new OzGPC_Label(titleName), "auto");
            valueTD.Class = "ControlTableTitle";
            valueTD.Colspan = 2;
        }

        /// <summary>
        /// No row is added and null is returned when the value is null, an OzGPC_Null, or a
        /// non-component whose text is empty.
        /// </summary>
        public OzGPC AddValueRow(OzA_Details_ControlTable a, OzPropertyDesc prop)
        {
            OzManagedItem ownerItem = GetPropertyOwner(prop);
            object value = prop.GetValue(ownerItem);
            if (value == null)
                return null;

            if (value.GetType() == typeof(OzGPC_Null))
                return null;
            if (!(value is OzGPC) && String.IsNullOrEmpty(value.ToString()))
                return null;

            // A trailing colon is added to non-empty names, so "Status" becomes "Status:"; an
            // empty name stays empty and the value then spans both columns.
            string displayname = a.Label ?? a.Name ?? "";
            if (!displayname.EndsWith(":") && !String.IsNullOrEmpty(displayname))
                displayname += ":";

            OzGPC valueGPC = GetGPC(value, a);

            if (!string.IsNullOrEmpty(a.CSSStyle))
            {
                valueGPC.CSS.BuildCSSFromString(a.CSSStyle);
                valueGPC.CSSUpdate();
            }

            OzGPC_TableData valueTD = AddValueTD(displayname, valueGPC, a.LabelVisibility);

            var controlTableKey = a.Name ?? a.Label ?? "";
            // TryAdd keeps the first entry for a key, so a later row with the same key is shown
            // but is not refreshed on change.
            _controlTableEntries.TryAdd(controlTableKey, new OzControlTableEntry(prop, valueTD, a));

            return valueTD;
        }

        /// <summary>
        /// Components pass through unchanged, plain values without a type become HTML-encoded text,
        /// and typed values are built by OzGPC.Create with the attribute's init parameters.
        /// </summary>
        private OzGPC GetGPC(object value, OzA_Details_ControlTable a)
        {
            OzGPC valueGPC = null;

            if (value is OzGPC)
                valueGPC = value as OzGPC;
            else if (a.Type == null)
                valueGPC = new OzGPC_HtmlRaw(WebUtility.HtmlEncode(value?.ToString()));
            else
                valueGPC = OzGPC.Create(a.Type, value, a.InitParameters);

            // With popup text, the value and a popup description are placed side by side, 8px
            // apart and centred vertically.
            if (string.IsNullOrEmpty(a.Popup))
                return valueGPC;

            var list = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "8px",
            };
            list.CSS.Box.AlignItems = BoxAlignItems.Center;
            list.CSSUpdate();
            var popup = new OzGPC_PopUpDesc(a.Popup);

            list.AddItems(new OzGPC[] { valueGPC, popup });

            return list;
        }

        /// <summary>
        /// Returns null and adds nothing when value is null; otherwise every call starts a new row.
        /// </summary>
        public OzGPC_TableData AddValueTD(string label, OzGPC value, OzVisibility visibility = OzVisibility.Visible)
        {
            if (value == null)
                return null;

            Table.AddRow();

            // The label cell is left out when the label is empty or marked Hidden; only an empty
            // label makes the value span two columns.
            if (!string.IsNullOrEmpty(label) && visibility != OzVisibility.Hidden)
            {
                var title = new OzGPC_Label(label);
                title.AddClass("ControlTableItemLabel");
                Table.AddItem(title, "auto");
            }

            var TD = Table.AddItem(value, "auto");
            TD.AddClass("ControlTableItemValue");

            if (string.IsNullOrEmpty(label))
                TD.Colspan = 2;

            return TD;
        }

        /// <summary>
        /// The string is wrapped as raw HTML without encoding.
        /// </summary>
        public OzGPC AddValueRow(string label, string value)
        {
            return AddValueTD(label, new OzGPC_HtmlRaw(value));
        }

        /// <summary>
        /// Properties carrying the control-table attribute on the item itself resolve to the item;
        /// otherwise the item's powers are searched, and null results when none declares it.
        /// </summary>
        private OzManagedItem GetPropertyOwner(OzPropertyDesc propDesc)
        {
            var powerHost = _managedItem as IOzPowerHost;
            if (powerHost == null)
                return _managedItem;

            var propertiesWithAttribute = _managedItem.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Details_ControlTable));
            if (propertiesWithAttribute.Contains(propDesc))
                return _managedItem;

            return GetPropertyContainerPower(propDesc, powerHost);
        }

        private OzPower GetPropertyContainerPower(OzPropertyDesc propDesc, IOzPowerHost powerHost)
        {
            // Powers are checked in the order GetPowers returns them and the first one whose
            // description lists the property wins.
            foreach (Type p in powerHost.PowerHost.GetPowers())
            {
                OzPower power = powerHost.PowerHost.GetPower(p);
                var propertiesWithAttribute = power.EntityDescription.GetPropertiesWithAttribute(typeof(OzA_Details_ControlTable));
                if (propertiesWithAttribute.Contains(propDesc))
                    return power;
            }

            return null;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Unsubscribing first stops new change events from starting after teardown begins.
                if (_managedItem != null)
                    _managedItem.OnPropertyChanged -= _managedItem_OnPropertyChanged;

                if (Section != null)
                {
                    Section.Dispose();
                    Section = null;
                }

                if (_controlTableEntries != null)
                {
                    foreach (var item in _controlTableEntries)
                        item.Value.Dispose();

                    _controlTableEntries.Clear();
                    _controlTableEntries = null;
                }

                if (Table != null)
                {
                    Table.Dispose();
                    Table = null;
                }

                base.Dispose();
            }
        }
    }
}
