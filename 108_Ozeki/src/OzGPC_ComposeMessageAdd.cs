/*
 * Builds a two-row table entry for one SMS message type in the compose menu. The first row holds
 * the type's mini icon, a +/- button and the type name as a hyperlink. The second row holds a
 * sub-list, hidden at first, with the form-header description and, when derived types are found,
 * one link per subtype. Links are wired either as client-side hrefs carrying data attributes or,
 * when _usingLinks is false, as server click handlers that raise OnAdmin with the type mapped in
 * _pages. Dispose unhooks those handlers and disposes the controls this class created.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Concurrent;

    public class OzGPC_ComposeMessageAdd : OzGPC_Table
    {
        /// <summary>
        /// Raised from ComposeJS_OnClick with the message type registered for the clicked label.
        /// </summary>
        public event EventHandler<OzEventArgs<Type>> OnAdmin;

        private void CallOnAdmin(Type item)
        {
            OnAdmin.Raise(this, new OzEventArgs<Type>(item), null);
        }

        private OzGPC_Button _btn;
        private OzGPC_Label _name;
        private OzGPC_List _subList;

        /// <summary>
        /// Chooses client-side href wiring (true) or server click events (false); nothing in this
        /// class changes it from true.
        /// </summary>
        private bool _usingLinks = true;

        /// <summary>
        /// Maps each clickable label to the message type it opens; ComposeJS_OnClick looks the
        /// sender up here, and Dispose walks it to unhook and dispose the labels.
        /// </summary>
        private ConcurrentDictionary<OzGPC, Type> _pages;

        public OzGPC_ComposeMessageAdd(Type messagetype, bool alltype = true)
        {
            _pages = new ConcurrentDictionary<OzGPC, Type>();

            // With alltype false no derived types are searched, so the row becomes a direct link
            // with no subtype entries.
            Type[] subtypes = alltype ? OzReflection.FindDerivedTypesInAllAssemblies(messagetype, false) : null;
            TableRow(messagetype, subtypes);

            CSS.Box.MaxWidth = "290px";
            CSSUpdate();
        }
               
        /// <summary>
        /// Returns an empty string when the type is null or has no OzA_FormHeader, so callers can
        /// use the result as label text without a null check.
        /// </summary>
        public static string GetFormHeaderDescription(Type type)
        {
            if (type == null) { return string.Empty; }

            var attrib = OzReflection.GetCustomAttribute<OzA_FormHeader>(type);
            if (attrib == null) { return string.Empty; }
            return attrib.DescriptionLabel;
        }
        private void TableRow(Type messageType, Type[] subType)
        {
            _subList = new OzGPC_List
            {
                ItemDistance = "3px"
            };

            OzGPC_Image img = new OzGPC_Image(OzEntityDescription.GetMiniIcon(messageType));

            _btn = createButton();

            _name = createNameLabel(messageType);

            // The same toggle script is used by the button and, when subtypes exist, by the name
            // link.
            string btn_onclick = "ComposeMessageShowOrHideDiv('" + _btn.ID + "', '" + _subList.ID + "');";

            // Throws unless the type has a public parameterless constructor and derives from
            // OzSMSMessage; the instance is only used to read SMSMessageType for the URL.
            var jsonmessage = (OzSMSMessage)Activator.CreateInstance(messageType);
            string messageUrl = "/" + CyneTraStrings.UrlEncode(OzAppSMSGw.Instance.AppName) + "/?a=Compose&messageType=" + OzA_NiceTypeName.Get(jsonmessage.SMSMessageType);
            // With subtypes the name link must not navigate, because clicking it opens the
            // sub-list instead.
            if (subType != null && subType.Length != 0)
            {
                messageUrl = "javascript:void()"; //name js onclick triggers
            }
            OzGPC_Hyperlink hl = new OzGPC_Hyperlink(messageUrl, _name, OzTargetPage._blank);

            OzGPC_List buttonAndLink = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            buttonAndLink.CSS.Box.AlignItems = BoxAlignItems.Center;
            buttonAndLink.CSSUpdate();
            buttonAndLink.AddItems(_btn, hl);

            OzGPC_TableRow tr1 = new OzGPC_TableRow();
            OzGPC_TableData td = new OzGPC_TableData(buttonAndLink);
            td.CSS.Box.VerticalAlign = BoxVerticalAlign.Middle;
            td.CSSUpdate();

            tr1.AddTableData(new OzGPC_TableData(img));
            tr1.AddTableData(td);

            // The description is always the first sub-list item, even when it is an empty string.
            OzGPC_Label lbl = new OzGPC_Label(GetFormHeaderDescription(messageType), "10px");
            _subList.Add(lbl);
            if (subType != null && subType.Length != 0)
            {
                hl.JS.Script.OnClick.Function.Custom = btn_onclick;

                //make it expandable
                foreach (Type t in subType)
                {
                    AddLink(_subList, t);
                }
            }
            else
            {
                if (_usingLinks)
                {
                    // With no subtypes, the name label itself carries the mastertype data
                    // attributes.
                    SetLinkHref(_name, messageType, _subList.ID, false);
                }
                else
                {
                    SetLinkOnClick(_name);
                }

                // Appended after whatever script SetLinkHref added, so a click both sets the href
                // and reveals the sub-list.
                _name.JS.Script.OnClick.Function.Custom += " ComposeMessageShowDiv('" + _btn.ID + "', '" + _subList.ID + "');";
                // TryAdd leaves an existing entry in place, so each label is registered at most
                // once.
                _pages.TryAdd(_name, messageType);
            }

            OzGPC_TableRow tr2 = new OzGPC_TableRow();
            tr2.AddTableData(new OzGPC_TableData());
            tr2.AddTableData(new OzGPC_TableData(_subList));

            // The sub-list stays hidden until OpenSubList or the client script shows it.
            _subList.CSS.Box.Display = BoxDisplay.None;
            _subList.CSSUpdate();

            AddRow(tr1);
            AddRow(tr2);

            _btn.JS.Script.OnClick.Function = new OzJSFunction(btn_onclick);
        }

        private OzGPC_Button createButton()
        {
            OzGPC_Button btn = new OzGPC_Button("+");
            btn.Class = string.Empty;
            btn.CSS.Text.LineHeight = "0px";
            btn.CSS.Box.Width = "12px";
            btn.CSS.Box.Height = "12px";
            btn.CSS.Box.Padding = "0px";
            btn.CSSUpdate();
            return btn;
        }

        private OzGPC_Label createNameLabel(Type messageType)
        {
            OzGPC_Label name = new OzGPC_Label(OzA_NiceTypeName.GetName(messageType));
            name.CSS.Text.FontSize = "13px";
            name.CSS.Text.FontWeight = OzFontWeight.Bold;
            name.CSSUpdate();
            return name;
        }

        public void OpenSubList()
        {
            if (_btn == null) { return; }
            if (_subList == null) { return; }
            _btn.Label = "-";
            // Removing the Display property, rather than setting a value, lets the element fall
            // back to its default display.
            _subList.CSS.Box.RemoveCSS(BoxPropertiesEnum.Display);
            _subList.CSSUpdate();
        }

        public void CloseSubList()
        {
            if (_btn == null) { return; }
            if (_subList == null) { return; }
            _btn.Label = "+";
            _subList.CSS.Box.Display = BoxDisplay.None;
            _subList.CSSUpdate();
        }

        private void AddLink(OzGPC_List sublist, Type type)
        {
            OzGPC_Label link = sublist.Add_Label(OzA_NiceTypeName.GetName(type));
            link.CSS.Text.FontSize = "11px";
            link.CSSUpdate();

            if (_usingLinks)
            {
                SetLinkHref(link, type, sublist.ID, true);
            }
            else
            {
                SetLinkOnClick(link);

            }

            _pages.TryAdd(link, type);
        }

        private void SetLinkOnClick(OzGPC link)
        {
            link.JS.Script.InitScript(OzScriptType.OnClick);
            link.JS.OnClick += ComposeJS_OnClick;
        }

        private void SetLinkHref(OzGPC link, Type type, string sublistid, bool issubtype)
        {
            // For a subtype this yields attributes like data-subtype='X' data-sublist='id'
            // data-btn='id', where X is the nice name of the instance's SMSMessageType; issubtype
            // switches the first key to mastertype.
            OzSMSMessage jsonmessage = (OzSMSMessage)Activator.CreateInstance(type);
            if (jsonmessage != null)
            {
                string subtypeLabel = issubtype ? "subtype" : "mastertype";
                string nicetype = OzA_NiceTypeName.Get(jsonmessage.SMSMessageType);
                string data = string.Format("data-{0}='{1}'", subtypeLabel, nicetype);
                string sublistData = string.Format(" data-sublist='{0}'", sublistid);
                string btnData = string.Format(" data-btn='{0}'", _btn.ID);
                link.CustomData = data + sublistData + btnData;
                link.JS.Script.InitScript(OzScriptType.OnClick);
                link.JS.Script.OnClick.Function.Custom += " ComposeMessageSetHref('" + nicetype + "');";
            }
        }

        private void ComposeJS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            if (sender is OzGPC_Label)
            {
                var label = sender as OzGPC_Label;
                // The indexer throws for a label missing from _pages; every label wired through
                // SetLinkOnClick is added by AddLink or by TableRow.
                CallOnAdmin(_pages[label]);
                return;
            }
        }

        /// <summary>
        /// IsDisposed is checked both outside and inside the SYNC lock, so a repeated or concurrent
        /// call returns without doing anything.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_btn != null)
                {
                    _btn.Dispose();
                    _btn = null;
                }
                if (_name != null)
                {
                    _name.JS.OnClick -= ComposeJS_OnClick;
                    _name.Dispose();
                    _name = null;
                }
                if (_pages != null)
                {
                    foreach (var kvp in _pages)
                    {
                        if (kvp.Key.JS != null)
                        {
                            kvp.Key.JS.OnClick -= ComposeJS_OnClick;
                        }
                        kvp.Key.Dispose();
                    }
                    _pages.Clear();
                    _pages = null;
                }
                if (_subList != null)
                {
                    _subList.Dispose();
                    _subList = null;
                }
                // The base is disposed inside the lock, after the child controls.
                base.Dispose();
            }
        }
    }
}
