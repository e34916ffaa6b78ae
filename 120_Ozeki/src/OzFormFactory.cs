/*
 * Builds a form object (OzGPC_GForm) for any object from the OzA_Form attributes on its property
 * tree. Create first sets up the style and header, then resets the per-build state: tab control,
 * group box map, root table and input map. It then walks the ordered properties, making one input
 * control per attributed property and wrapping it in table rows for the label, description, popup
 * and validator. Those rows go into the root table, a tab page, a group box, or a group box inside
 * a tab page. Because the instance fields hold this build state, a later Create replaces what
 * FormItems and InputLines expose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace Ozeki
{
    public class OzFormFactory
    {
        /// <summary>
        /// Taken from Create's argument, or built from the object's runtime type when none is
        /// given.
        /// </summary>
        private OzEntityDescription itemDescription;
        /// <summary>
        /// The type-level OzA_Form attribute, if any; when present its Name replaces the factory
        /// Name as the form name.
        /// </summary>
        private OzA_Form ozA_Form;
        /// <summary>
        /// Set in createFormTop and read by tab, input and view-mode logic later in the build, so
        /// createFormTop has to run before any property is processed.
        /// </summary>
        private OzGForm_Style _style;
        /// <summary>
        /// Created for every build but placed into FormItems only when the first tab page is
        /// actually created.
        /// </summary>
        private OzGPC_TabControl tabcontrol;
        /// <summary>
        /// Tab pages in creation order; FindTabItem matches them by the raw HTML of their header
        /// against the attribute's TabPage text.
        /// </summary>
        private List<OzGPC_TabItem> tabPageList;
        /// <summary>
        /// Records whether the row holding the tab control has already been appended to FormItems,
        /// so it is added once per build.
        /// </summary>
        private bool _tabFlag;
        /// <summary>
        /// Same dictionary instance as the form's GroupBoxesByTabPageName; keys come from
        /// OzGPC_GForm.GetTabPageNameKey, so the form and the factory resolve tab page names alike.
        /// </summary>
        private Dictionary<string, List<OzGPC_GroupBox>> _groupBoxesByTabPageName;
        /// <summary>
        /// CSS classes given to generated labels; LabelPositionSet picks the right- or left-aligned
        /// one from the label position.
        /// </summary>
        public const string Generatorclassright = "GeneratedLabel TextRight";
        public const string Generatorclassleft = "GeneratedLabel TextLeft";
        /// <summary>
        /// Image used as the help icon that carries an attribute's Popup text as a tooltip.
        /// </summary>
        public const string Question_Img = "question.svg";

        /// <summary>
        /// Used as the form name unless the type has an OzA_Form attribute, and as the prefix of
        /// every generated IInput name.
        /// </summary>
        public String Name { get; private set; }
        /// <summary>
        /// Keyed by the attribute Name after parent-name prefixing; TryAdd keeps the first entry
        /// when two properties end up with the same name.
        /// </summary>
        public ConcurrentDictionary<String, OzGForm_InputData> InputLines { get; private set; }
        public OzGPC_Table FormItems { get; private set; }
        /// <summary>
        /// Copied onto each tab control created by createFormTabControl.
        /// </summary>
        public OzGPC_TabControl.TabControlStyle TabControlStyle { get; set; }

        /// <summary>
        /// With the default empty name, generated input names are just the attribute names.
        /// </summary>
        public OzFormFactory(string name = "")
        {
            Name = name;
        }

        /// <summary>
        /// Called once per Create; a subclass can return a derived form type and the rest of the
        /// build still works on it through the base type.
        /// </summary>
        protected virtual OzGPC_GForm GetFormInstance()
        {
            return new OzGPC_GForm();
        }

        /// <summary>
        /// Order matters: createFormTop sets _style, createFormTabControl resets the tables and
        /// maps, and only then does buildForm add rows to them. A null object returns null before
        /// any state is touched.
        /// </summary>
        public OzGPC_GForm Create(object obj, OzGForm_Style style = null, OzEntityDescription itemDesc = null)
        {
            softwareLicenseCheck(false);
            if (obj == null) return null;
            itemDescription = itemDesc ?? OzEntityDescription.Create(obj.GetType());
            OzGPC_GForm form = GetFormInstance();
            createFormTop(obj, form, style, itemDescription);
            createFormTabControl(form);
            buildForm(form, obj);

            return form;
        }

        /// <summary>
        /// Sort key: 0 without an attribute, else the attribute's Order plus ten times the parent's
        /// Order when the parent has one. Example: Order 3 under a parent with Order 2 gives 23, so
        /// it sorts after a top-level Order 20. OrderBy is stable, so ties keep tree order.
        /// </summary>
        private List<OzPropertyTreeItem> OrderProperties(List<OzPropertyTreeItem> list)
        {
            return list.OrderBy(x =>
            {
                if (x.FormAttr == null) return 0;
                int ret = x.FormAttr.Order;
                if (x.ParentDescription != null)
                {
                    if (x.ParentDescription.FormAttr == null) return ret;
                    ret += x.ParentDescription.FormAttr.Order * 10;
                }
                return ret;
            }).ToList();
        }

        private void AddToTable(List<OzGPC_TableRow> ozgpcs, OzGPC_Table table)
        {
            foreach (var item in ozgpcs)
                table.AddRow(item);
        }

        /// <summary>
        /// The form keeps the unsorted tree in PropertyTree; generation uses the sorted copy, and
        /// the final step hands the root table and input map to the form.
        /// </summary>
        private void buildForm(OzGPC_GForm form, object obj)
        {
            if (form == null) return;
            form.DataObject = obj;
            List<OzPropertyTreeItem> list = OzPropertyTree.GetPropertyTree4Form(obj, _style);
            form.PropertyTree = list;
            // Sorting happens before AttachFormAttrOfParent adds the parent's Order into each
            // child's Order, so that later change does not affect this ordering.
            list = OrderProperties(list);
            foreach (var item in list)
                GenerateInputLinesForProperty(form, item);
            AddInputLinesToForm(form);
        }

        /// <summary>
        /// A null style becomes a default one. An OzA_FormHeader on the type overwrites
        /// DisplayStyle, GroupBoxWidth and TabControlWidth on the style object that is passed in.
        /// </summary>
        private void createFormTop(object obj, OzGPC_GForm form, OzGForm_Style style, OzEntityDescription itemDescription)
        {
            if (style == null) style = new OzGForm_Style();
            OzA_FormHeader formHeaderAttr = itemDescription.GetCustomAttribute(typeof(OzA_FormHeader)) as OzA_FormHeader;
            if (formHeaderAttr != null)
            {
                style.DisplayStyle = formHeaderAttr.DisplayStyle;
                style.GroupBoxWidth = formHeaderAttr.GroupBoxWidth;
                style.TabControlWidth = formHeaderAttr.TabControlWidth;
            }
            _style = style;
            form.FormStyle = _style;
            if (_style.IsDescriptionEnabled)
            {
                form.Description = GetHtmlFormHeader(itemDescription);
            }
            form.Name = Name;
            ozA_Form = itemDescription.GetCustomAttribute(typeof(OzA_Form)) as OzA_Form;
            if (ozA_Form != null)
            {
                form.Name = ozA_Form.Name;
            }
        }

        /// <summary>
        /// Lays out a horizontal list with the optional icon first, then a vertical list holding
        /// the title and description. Auto height and a flex-shrink of 0 stop the header from being
        /// squeezed by the form body.
        /// </summary>
        public static OzGPC GetHtmlFormHeader(OzEntityDescription ed)
        {
            OzA_FormHeader formHeaderAttr = ed.GetCustomAttribute(typeof(OzA_FormHeader)) as OzA_FormHeader;
            OzA_Description descriptionAttr = ed.GetCustomAttribute(typeof(OzA_Description)) as OzA_Description;
            OzGPC_List htmlFormHeader = new OzGPC_List
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "5px",
            };

            htmlFormHeader.CSS.Box.Height = "auto";
            htmlFormHeader.CSS.Box.FlexShrink = "0";
            htmlFormHeader.CSSUpdate();

            OzGPC_List typeAndDesc = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "5px",
            };
            createIcon(ed, htmlFormHeader);
            createTitle(ed, formHeaderAttr, descriptionAttr, typeAndDesc);
            createTitleDesc(ed, formHeaderAttr, descriptionAttr, typeAndDesc);
            htmlFormHeader.Add(typeAndDesc);

            return htmlFormHeader;
        }

        /// <summary>
        /// Adds nothing when the type has no OzA_Icon attribute.
        /// </summary>
        private static void createIcon(OzEntityDescription ed, OzGPC_List htmlFormHeader)
        {
            OzA_Icon icon = (OzA_Icon)ed.GetCustomAttribute(typeof(OzA_Icon));
            if (icon == null) return;
            OzGPC_Image ret = new OzGPC_Image(icon.Name);
            ret.Class = "DefaultIcon";
            htmlFormHeader.Add(ret);
        }

        /// <summary>
        /// An explicit DescriptionTitle wins. Otherwise the type's NiceTypeName is shown only when
        /// canDisplayTitle allows it, and in both cases the title is bold.
        /// </summary>
        private static void createTitle(OzEntityDescription ed, OzA_FormHeader formHeaderAttr, OzA_Description descriptionAttr, OzGPC_List typeAndDesc)
        {
            OzGPC_Label typeNameLabel = null;
            if (formHeaderAttr != null && formHeaderAttr.DescriptionTitle != null)
            {
                typeNameLabel = new OzGPC_Label(formHeaderAttr.DescriptionTitle);
            }
            else if (canDisplayTitle(ed, formHeaderAttr))
            {
                typeNameLabel = new OzGPC_Label(ed.NiceTypeName);
            }
            if (typeNameLabel != null)
            {
                typeNameLabel.CSS.Text.FontWeight = OzFontWeight.x700;
                typeNameLabel.CSSUpdate();
                typeAndDesc.Add(typeNameLabel);
            }
        }

        /// <summary>
        /// True when the entity has an icon with a non-empty name, or, without one, when the header
        /// attribute has a non-empty DescriptionLabel.
        /// </summary>
        private static bool canDisplayTitle(OzEntityDescription ed, OzA_FormHeader formHeaderAttr)
        {
            if (!hasIcon(ed))
            {
                if (formHeaderAttr == null || String.IsNullOrEmpty(formHeaderAttr.DescriptionLabel)) return false;
            }
            return true;
        }

        private static bool hasIcon(OzEntityDescription ed)
        {
            if (ed.Icon == null) return false;
            if (string.IsNullOrEmpty(ed.Icon.Name)) return false;
            return true;
        }

        /// <summary>
        /// With a header attribute only its DescriptionLabel is used, and a null label means no
        /// description at all. Without one, the description attribute's Description100 is preferred
        /// when non-empty, else its Description. The raw content is capped at 300px and justified.
        /// </summary>
        private static void createTitleDesc(OzEntityDescription ed, OzA_FormHeader formHeaderAttr, OzA_Description descriptionAttr, OzGPC_List typeAndDesc)
        {
            string content = null;
            if (formHeaderAttr != null)
            {
                content = formHeaderAttr.DescriptionLabel;
            }
            else if (descriptionAttr != null)
            {
                if (!string.IsNullOrEmpty(descriptionAttr.Description100)) content = descriptionAttr.Description100;
                else content = descriptionAttr.Description;
            }
            if (content != null)
            {
                OzGPC_Label label = new OzGPC_Label(content, OzGPC_Label.ContentMode.Raw);
                label.CSS.Box.MaxWidth = "300px";
                label.CSS.Text.TextAlign = TextAlign.Justify;
                label.CSSUpdate();
                typeAndDesc.Add(label);
            }
        }

        /// <summary>
        /// Resets every per-build collection so a second Create on the same factory starts empty.
        /// The tab control is attached to the form here, but it becomes visible only once
        /// FindTabItem adds its row to FormItems.
        /// </summary>
        private void createFormTabControl(OzGPC_GForm form)
        {
            _tabFlag = false;
            tabPageList = new List<OzGPC_TabItem>();

            tabcontrol = new OzGPC_TabControl();
            tabcontrol.TabStyle = this.TabControlStyle;
            form.TabControl = tabcontrol;

            _groupBoxesByTabPageName = new Dictionary<string, List<OzGPC_GroupBox>>();
            form.GroupBoxesByTabPageName = _groupBoxesByTabPageName;

            FormItems = new OzGPC_Table();
            FormItems.CSS.Box.Width = "100%";
            FormItems.CSSUpdate();
            InputLines = new ConcurrentDictionary<string, OzGForm_InputData>();
        }

        /// <summary>
        /// Only reached when the tab control is enabled, so FindTabItem finds or creates the page
        /// named by the attribute.
        /// </summary>
        private void AddToTabItem(List<OzGPC_TableRow> rows, OzA_Form attribute)
        {
            OzGPC_Table table = FindTabItem(attribute, true).Content as OzGPC_Table;
            if (table != null)
                AddToTable(rows, table);
        }

        /// <summary>
        /// Returns null when tabs are disabled or TabPage is empty. Otherwise it returns the
        /// existing page with that header text, or creates one with a 100%-wide table. The first
        /// page created appends the tab control as a two-column row to FormItems at the current
        /// position. New pages are remembered in tabPageList only when flag is true, and both
        /// callers pass true.
        /// </summary>
        private OzGPC_TabItem FindTabItem(OzA_Form attribute, bool flag)
        {
            if (!_style.IsTabcontrolEnabled) return null;
            int ind = -1;
            if (!String.IsNullOrEmpty(attribute.TabPage))
            {
                // Headers are always the OzGPC_HtmlRaw created below, so the cast matches pages
                // made here.
                ind = tabPageList.FindIndex(x => ((OzGPC_HtmlRaw)x.Header).Html == attribute.TabPage);
            }
            OzGPC_TabItem ret = null;
            if (ind == -1)
            {
                if (!String.IsNullOrEmpty(attribute.TabPage))
                {
                    OzGPC_Table con = new OzGPC_Table();
                    con.CSS.Box.Width = "100%";
                    con.CSSUpdate();
                    ret = new OzGPC_TabItem(new OzGPC_HtmlRaw(attribute.TabPage), con);
                }
                if (ret != null)
                {
                    tabcontrol.AddTab(ret);
                    if (!_tabFlag)
                    {
                        OzGPC_TableRow tr = new OzGPC_TableRow();
                        OzGPC_TableData td = new OzGPC_TableData(tabcontrol);
                        td.Colspan = 2;
                        tr.AddTableData(td);
                        FormItems.AddRow(tr);
                        _tabFlag = true;
                    }
                    if (flag) tabPageList.Add(ret);
                }
            }
            else
            {
                ret = tabPageList[ind];
            }
            return ret;
        }

        /// <summary>
        /// Creates the control type once, reads the property value, then tries in turn an input
        /// collection, a plain IInput, and finally a fresh instance built with the value as its
        /// constructor argument. Any exception is logged as a warning and turned into a label
        /// showing the error, so one bad property does not stop the form.
        /// </summary>
        public OzGPC CreateInputGPCFromType(OzGeneratedType inputType)
        {
            try
            {
                OzGPC inputGPC = ceateInputGPCInstance(inputType);
                object propertyValue = OzPropertyTreeItemEx.GetPropertyValue(inputType.PropertyInfo, inputType.PropertyInfo.ParentObject);
                OzGPC ret = createAsInputCollection(inputType, propertyValue, inputGPC);
                if (ret != null)
                    return ret;
                ret = createAsInput(inputType, propertyValue, inputGPC);
                if (ret != null)
                    return ret;
                ret = createAsGenericGPC(inputType, propertyValue, inputGPC);
                return ret;
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning, "Form generator could not create type " + inputType.Name + ". " + e.Message);
                string text = "Could not create input for " + inputType.Name + " (" + inputType.Type.Name + "). " + e.Message;
                if (e.InnerException != null)
                    text += " " + e.InnerException.ToString();
                OzGPC_Label label = new OzGPC_Label(text);
                return label;
            }
        }

        /// <summary>
        /// InitParameters, when present, are passed as constructor arguments to the control type.
        /// </summary>
        private OzGPC ceateInputGPCInstance(OzGeneratedType type)
        {
            OzGPC inputGPC;
            var tp = type.Type;
            if (type.InitParameters != null)
                inputGPC = Activator.CreateInstance(tp, type.InitParameters) as OzGPC;
            else
                inputGPC = Activator.CreateInstance(tp) as OzGPC;
            if (inputGPC == null) return null;
            return inputGPC;
        }

        /// <summary>
        /// Collections receive the property metadata along with the value, unlike plain inputs.
        /// </summary>
        private OzGPC createAsInputCollection(OzGeneratedType type, object propertyValue, OzGPC o)
        {
            IOzInputCollection inputCollection = o as IOzInputCollection;
            if (inputCollection == null) return null;
            inputCollection.Name = type.Name;
            inputCollection.SetValue(propertyValue, type.PropertyInfo);
            return (OzGPC)inputCollection;
        }

        private OzGPC createAsInput(OzGeneratedType type, object propertyValue, OzGPC o)
        {
            IInput input = o as IInput;
            if (input == null) return null;
            input.Name = type.Name;
            input.SetValue(propertyValue);
            return (OzGPC)input;
        }

        /// <summary>
        /// Used for display-only controls: the parameterless instance is disposed and replaced by
        /// one constructed from the value. A null value returns null, which createInputGPC turns
        /// into a "Cannot create" label.
        /// </summary>
        private OzGPC createAsGenericGPC(OzGeneratedType type, object propertyValue, OzGPC o)
        {
            if (propertyValue == null) return null;
            Type t = type.Type;
            o.Dispose();
            o = null;
            o = Activator.CreateInstance(t, new object[] { propertyValue }) as OzGPC;
            return o;
        }

        /// <summary>
        /// Properties without an OzA_Form attribute produce no rows. Parent settings are merged
        /// first, so the control name, tab page and group box already reflect the parent when the
        /// input is created and placed.
        /// </summary>
        public void GenerateInputLinesForProperty(OzGPC_GForm form, OzPropertyTreeItem prop)
        {
            OzA_Form formAttr = prop.FormAttr;
            if (formAttr == null) return;
            AttachFormAttrOfParent(prop);
            OzGPC ozgpc = createInputGPC(formAttr, prop, form);
            List<OzGPC_TableRow> trList = createInputLines(prop, ozgpc);
            addInputLinesToTabPages(formAttr, trList);
        }

        /// <summary>
        /// A style entry in RequiredPropertyStyle keyed by the attribute name takes precedence;
        /// when it exists, the attribute's own CSSStyle is not applied.
        /// </summary>
        private OzGPC createInputGPC(OzA_Form attribute, OzPropertyTreeItem propertyInfo, OzGPC_GForm form)
        {
            var gtype = new OzGeneratedType(attribute.Type, attribute.Name, propertyInfo, attribute.InitParameters);
            var ozgpc = CreateInputGPCFromType(gtype);
            if (ozgpc == null)
            {
                ozgpc = new OzGPC_Label("Cannot create input GPC for " + attribute.Name);
                return ozgpc;
            }
            setInputName(form, ozgpc);
            string val;
            if (_style.RequiredPropertyStyle.TryGetValue(attribute.Name, out val))
            {
                ozgpc.CSS.BuildCSSFromString(val);
                ozgpc.CSSUpdate();
                return ozgpc;
            }

            if (!string.IsNullOrEmpty(attribute.CSSStyle))
            {
                ozgpc.CSS.BuildCSSFromString(attribute.CSSStyle);
                ozgpc.CSSUpdate();
            }
            return ozgpc;
        }

        /// <summary>
        /// Only IInput controls are renamed, with the form name prefixed. Example: form "Edit" and
        /// input "Email" give "EditEmail". Non-collection inputs also get a key-up handler bound to
        /// the form's OK button, and view mode disables them.
        /// </summary>
        private void setInputName(OzGPC_GForm form, OzGPC inputGpc)
        {
            IInput input = inputGpc as IInput;
            if (input == null) return;
            input.Name = form.Name + input.Name;
            if (inputGpc is IOzInputCollection) return;

            if (inputGpc.JS.Script.OnKeyUp != null)
            {
                // An existing OnKeyUp function is kept and the generated call is appended to its
                // custom code.
                var js = inputGpc.JS.Script.OnKeyUp.Function;
                js.Custom += "GeneratedKeyUp(event, '" + form.Ok.ID + "');";
            }
            else
            {
                inputGpc.JS.Script.InitScript(OzScriptType.OnKeyUp, null);
                inputGpc.JS.Script.OnKeyUp.Function = new OzJSFunction("GeneratedKeyUp(event, '" + form.Ok.ID + "');");
            }

            if (_style.ViewStyle == OzFormViewMode.View)
            {
                inputGpc.Enabled = false;
            }
        }

        /// <summary>
        /// The validator row created here is the one recorded in OzGForm_InputData. That data is
        /// stored both on the property item and in InputLines under the attribute name.
        /// </summary>
        private List<OzGPC_TableRow> createInputLines(OzPropertyTreeItem prop, OzGPC ozgpc)
        {
            var trList = CreateTRs(ozgpc, prop);
            var errRow = createValidatorTR(prop);
            if (errRow != null) trList.Add(errRow);
            OzGForm_InputData data = new OzGForm_InputData(prop, ozgpc, errRow);
            prop.GeneratedInput = data;
            InputLines.TryAdd(prop.FormAttr.Name, data);
            return trList;
        }

        private OzGPC_TableRow createValidatorTR(OzPropertyTreeItem prop)
        {
            if (prop.ValidatorAttr == null) return null;
            return new OzGPC_TableRow();
        }

        /// <summary>
        /// Neither name: root table. Group box only: a box in the root table. Tab page only: that
        /// page, or the root table when tabs are disabled. Both: a box inside the page, which
        /// AddToGroupAndTabItem also routes to the root table when tabs are disabled.
        /// </summary>
        private void addInputLinesToTabPages(OzA_Form attributeComp, List<OzGPC_TableRow> trList)
        {
            string fieldSetName = attributeComp.GroupBox;
            string tabPageName = attributeComp.TabPage;

            if (String.IsNullOrEmpty(fieldSetName) && String.IsNullOrEmpty(tabPageName))
            {
                AddToTable(trList, FormItems);
                return;
            }
            if (!String.IsNullOrEmpty(fieldSetName) && String.IsNullOrEmpty(tabPageName))
            {
                AddToGroupBox(trList, attributeComp);
            }
            if (String.IsNullOrEmpty(fieldSetName) && !String.IsNullOrEmpty(tabPageName))
            {
                if (_style.IsTabcontrolEnabled)
                {
                    AddToTabItem(trList, attributeComp);
                }
                else
                {
                    AddToTable(trList, FormItems);
                }
            }
            if (!String.IsNullOrEmpty(fieldSetName) && !String.IsNullOrEmpty(tabPageName))
            {
                AddToGroupAndTabItem(trList, attributeComp);
            }
        }

        /// <summary>
        /// An empty label name still adds an empty cell so the input stays in the second column.
        /// The 1px width makes the label column shrink to its content.
        /// </summary>
        private void LabelPositionSet(BoxVerticalAlign align, string csslabel, string lclass, string lname, ref OzGPC_TableRow tr)
        {
            if (String.IsNullOrEmpty(lname))
            {
                tr.AddTableData(new OzGPC_TableData());
                return;
            }
            OzGPC_Label label = new OzGPC_Label(lname, OzGPC_Label.ContentMode.Raw);
            FormatLabel(label, csslabel, lclass);
            OzGPC_TableData labelData = new OzGPC_TableData(label);
            labelData.CSS.Box.Width = "1px";
            labelData.CSS.Box.VerticalAlign = align;
            labelData.CSSUpdate();
            tr.AddTableData(labelData);

        }

        /// <summary>
        /// Appends a colon to the text, applies optional CSS, allows normal wrapping, and replaces
        /// any existing class with lclass.
        /// </summary>
        public static OzGPC_Label FormatLabel(OzGPC_Label label, string csslabel, string lclass)
        {
            label.Text += ":";
            if (!string.IsNullOrEmpty(csslabel))
            {
                label.CSS.BuildCSSFromString(csslabel);
            }
            label.CSS.Text.WhiteSpace = TextWhiteSpace.Normal;
            label.CSSUpdate();
            label.Class = lclass;
            return label;
        }

        /// <summary>
        /// Spans both columns so the description sits above the label and the input.
        /// </summary>
        public static OzGPC_TableRow CreateDescriptionRow(string descriptionHtml)
        {
            OzGPC_TableRow tr = new OzGPC_TableRow();
            OzGPC_TableData tdDesc = new OzGPC_TableData(new OzGPC_Label(descriptionHtml, OzGPC_Label.ContentMode.Raw)
            {
                Class = "DescriptionHeader",
            })
            {
                Colspan = 2
            };
            tr.AddTableData(tdDesc);
            return tr;
        }

        /// <summary>
        /// With an Above label, the text spans both columns. Otherwise UnderInput leaves an empty
        /// first cell (except for collections, which have no label column) so the text aligns under
        /// the input, and Total spans both columns. Any other BelowType leaves the row empty.
        /// </summary>
        private static OzGPC_TableRow CreateBelowDescription(OzPropertyTreeItem prop, OzGPC ozgpc)
        {
            OzGPC_TableRow tr = new OzGPC_TableRow();
            OzGPC_Label label = new OzGPC_Label(prop.FormAttr.Below, OzGPC_Label.ContentMode.Raw)
            {
                Class = "DescriptionHeader",
            };
            if (!String.IsNullOrEmpty(prop.FormAttr.CSSBelow))
            {
                label.CSS.BuildCSSFromString(prop.FormAttr.CSSBelow);
                label.CSSUpdate();
            }
            if (prop.FormAttr.LabelPosition == OzA.LabelPosition.Above)
            {
                BelowTotal(tr, label);
            }
            else
            {
                switch (prop.FormAttr.BelowType)
                {
                    case OzA.BelowType.UnderInput:
                        if (!(ozgpc is IOzInputCollection))
                            tr.AddTableData(new OzGPC_TableData());
                        OzGPC_TableData td = new OzGPC_TableData(label);
                        tr.AddTableData(td);
                        break;
                    case OzA.BelowType.Total:
                        BelowTotal(tr, label);
                        break;
                }
            }

            return tr;
        }
        private static void BelowTotal(OzGPC_TableRow headerTR, OzGPC_Label headerLab)
        {
            OzGPC_TableData tdHeader = new OzGPC_TableData(headerLab)
            {
                Colspan = 2
            };
            headerTR.AddTableData(tdHeader);
        }

        /// <summary>
        /// "_EMPTY_" means no label text, and other text is trimmed. Top variants align the label
        /// to the middle, middle variants to the bottom and bottom variants to sub, with left or
        /// right text class. None adds no cell, so the input takes the first column.
        /// </summary>
        private void SetLabelPosition(OzPropertyTreeItem prop, OzGPC_TableData inputTD, List<OzGPC_TableRow> trList, ref OzGPC_TableRow tr)
        {
            string csslabel = prop.FormAttr.CSSLabel;
            string lname = prop.FormAttr.Label;
            if (lname == "_EMPTY_") lname = "";
            if (!string.IsNullOrEmpty(lname))
            {
                lname = lname.Trim();
            }
            switch (prop.FormAttr.LabelPosition)
            {
                case OzA.LabelPosition.None:
                    break;
                case OzA.LabelPosition.Before:
                    LabelPositionSet(BoxVerticalAlign.Middle, csslabel, Generatorclassright, lname, ref tr);
                    break;
                case OzA.LabelPosition.Before_top_left:
                    LabelPositionSet(BoxVerticalAlign.Middle, csslabel, Generatorclassleft, lname, ref tr);
                    break;
                case OzA.LabelPosition.Before_top_right:
                    LabelPositionSet(BoxVerticalAlign.Middle, csslabel, Generatorclassright, lname, ref tr);
                    break;
                case OzA.LabelPosition.Before_middle_left:
                    LabelPositionSet(BoxVerticalAlign.Bottom, csslabel, Generatorclassleft, lname, ref tr);
                    break;
                case OzA.LabelPosition.Before_middle_right:
                    LabelPositionSet(BoxVerticalAlign.Bottom, csslabel, Generatorclassright, lname, ref tr);
                    break;
                case OzA.LabelPosition.Before_bottom_left:
                    LabelPositionSet(BoxVerticalAlign.Sub, csslabel, Generatorclassleft, lname, ref tr);
                    break;
                case OzA.LabelPosition.Before_bottom_right:
                    LabelPositionSet(BoxVerticalAlign.Sub, csslabel, Generatorclassright, lname, ref tr);
                    break;
                case OzA.LabelPosition.Above:
                    SetLabelPositionAbove(inputTD, prop, trList, lname);
                    break;
                case OzA.LabelPosition.After:
                case OzA.LabelPosition.Below:
                    // The label goes after or below the input (see CreateTRs); the empty cell keeps
                    // the input in the second column.
                    tr.AddTableData(new OzGPC_TableData());
                    break;
            }
        }

        /// <summary>
        /// The label of a field whose label stands after or below its input; null without label
        /// text.
        /// </summary>
        private static OzGPC_Label CreateLabelBesideInput(OzPropertyTreeItem prop)
        {
            string lname = prop.FormAttr.Label;
            if (String.IsNullOrEmpty(lname) || lname == "_EMPTY_") return null;
            OzGPC_Label label = new OzGPC_Label(lname.Trim(), OzGPC_Label.ContentMode.Raw)
            {
                Class = prop.FormAttr.LabelPosition == OzA.LabelPosition.After ? "VerticalLabel" : Generatorclassleft,
            };
            if (!string.IsNullOrEmpty(prop.FormAttr.CSSLabel))
            {
                label.CSS.BuildCSSFromString(prop.FormAttr.CSSLabel);
                label.CSSUpdate();
            }
            return label;
        }

        /// <summary>
        /// The input cell then spans both columns. A separate label row is added only with a name
        /// and no InputContainerType; its colon is appended here rather than through FormatLabel.
        /// </summary>
        private void SetLabelPositionAbove(OzGPC_TableData td, OzPropertyTreeItem prop, List<OzGPC_TableRow> trList, string lname)
        {
            td.Colspan = 2;
            if (!String.IsNullOrEmpty(lname) && prop.FormAttr.InputContainerType == null)
            {
                OzGPC_Label label = new OzGPC_Label(lname + ":", OzGPC_Label.ContentMode.Raw);
                if (!string.IsNullOrEmpty(prop.FormAttr.CSSLabel))
                {
                    label.CSS.BuildCSSFromString(prop.FormAttr.CSSLabel);
                    label.CSSUpdate();
                }
                label.Class = Generatorclassleft;
                OzGPC_TableRow labelTR = new OzGPC_TableRow();
                OzGPC_TableData labelTD = new OzGPC_TableData(label);
                labelTD.Colspan = 2;
                labelTR.AddTableData(labelTD);
                trList.Add(labelTR);
            }
        }

        /// <summary>
        /// Resulting row order: description row, above-label row, input row, below-label row, Below
        /// text row and validator row, each present only when configured. The input cell holds a
        /// horizontal list with the control, an After label, the After text and the popup icon.
        /// </summary>
        public List<OzGPC_TableRow> CreateTRs(OzGPC ozgpc, OzPropertyTreeItem prop)
        {
            List<OzGPC_TableRow> trList = new List<OzGPC_TableRow>();

            OzGPC_TableRow tr = new OzGPC_TableRow();
            OzGPC_TableData inputTD = new OzGPC_TableData();
            if (!(ozgpc is IOzInputCollection))
            {
                SetLabelPosition(prop, inputTD, trList, ref tr);
            }
            else
            {
                // Collections have no label column, so they take both columns. Their Above label
                // is used untrimmed and without the "_EMPTY_" check.
                inputTD.Colspan = 2;
                if (prop.FormAttr.LabelPosition == OzA.LabelPosition.Above)
                {
                    string lname = prop.FormAttr.Label;
                    SetLabelPositionAbove(inputTD, prop, trList, lname);
                }
            }

            // input, popup, after 
            OzGPC_List list = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "0.6em",
            };
            // Relative positioning gives absolutely positioned children of the list, such as the
            // popup, a reference box.
            list.CSS.Box.Position = BoxPosition.Relative;
            list.CSSUpdate();
            tr.AddTableData(inputTD);
            list.Add(ozgpc);
            // attribute
            OzA_Form attrComp = prop.FormAttr;
            OzGPC_Label labelBeside = attrComp.LabelPosition == OzA.LabelPosition.After || attrComp.LabelPosition == OzA.LabelPosition.Below
                ? CreateLabelBesideInput(prop) : null;
            if (labelBeside != null && attrComp.LabelPosition == OzA.LabelPosition.After)
                list.Add(labelBeside);
            if (!String.IsNullOrEmpty(attrComp.After))
            {
                OzGPC_Label after = new OzGPC_Label(attrComp.After, OzGPC_Label.ContentMode.Raw)
                {
                    Class = "VerticalLabel",
                };
                if (!String.IsNullOrEmpty(attrComp.CSSAfter))
                {
                    after.CSS.BuildCSSFromString(attrComp.CSSAfter);
                    after.CSSUpdate();
                }
                list.Add(after);
            }
            if (!String.IsNullOrEmpty(attrComp.Popup))
            {
                OzGPC_Image popupImg = new OzGPC_Image(Question_Img);
                popupImg.Class = "PopUp VerticalLabel";
                OzGPCEx_ToolTip.AddToolTip(popupImg, new OzGPC_HtmlRaw(attrComp.Popup));
                list.Add(popupImg);
            }
            if (!String.IsNullOrEmpty(attrComp.Description))
            {
                OzGPC_TableRow tdDesc = CreateDescriptionRow(attrComp.Description);
                // Inserted at the front so the description precedes even an Above label row
                // already in the list.
                trList.Insert(0, tdDesc);
            }
            inputTD.Element = list;
            trList.Add(tr);
            if (labelBeside != null && attrComp.LabelPosition == OzA.LabelPosition.Below)
            {
                OzGPC_TableRow labelTR = new OzGPC_TableRow();
                if (!(ozgpc is IOzInputCollection))
                    labelTR.AddTableData(new OzGPC_TableData());
                labelTR.AddTableData(new OzGPC_TableData(labelBeside));
                trList.Add(labelTR);
            }
            // below
            if (!String.IsNullOrEmpty(attrComp.Below))
            {
                OzGPC_TableRow belowTD = CreateBelowDescription(prop, ozgpc);
                trList.Add(belowTD);
            }
            if (prop.ValidatorAttr != null)
            {
                OzGPC_TableRow errTR = new OzGPC_TableRow();
                trList.Add(errTR);
            }
            return trList;
        }

        /// <summary>
        /// View mode switches the form action to Modify. The first tab is selected and the root
        /// table and input map are handed to the form.
        /// </summary>
        private void AddInputLinesToForm(OzGPC_GForm form)
        {
            if (_style.ViewStyle == OzFormViewMode.View)
            {
                form.ActionType = OzGPC_GForm.OzGFormActionType.Modify;
            }
            if (tabcontrol != null) tabcontrol.SetIndex(0, true);
            form.Table = FormItems;
            form.InputLines = InputLines;
        }

        /// <summary>
        /// Changes the attribute objects in place: group box, tab page and name first, then the
        /// Order. Example: parent Order 2 and child Order 3 leave the child with Order 5.
        /// </summary>
        public void AttachFormAttrOfParent(OzPropertyTreeItem prop)
        {
            OzA_Form formOfThis = prop.FormAttr;
            if (formOfThis == null) return;
            if (prop.ParentDescription == null || prop.ParentDescription.FormAttr == null) return;
            OzA_Form formOfParent = prop.ParentDescription.FormAttr;

            adjustGroupProperties(formOfThis, formOfParent);

            adjustTabProperties(formOfThis, formOfParent);

            adjustNameProperties(formOfThis, formOfParent);

            formOfThis.Order += formOfParent.Order;
        }

        /// <summary>
        /// With ParentLevel mode and both names set, the child moves into the parent's box; an
        /// empty name inherits the parent's. The hidden flag is only ever copied as true, never
        /// cleared.
        /// </summary>
        private void adjustGroupProperties(OzA_Form A_Form, OzA_Form A_FormOfParent)
        {
            if (!String.IsNullOrEmpty(A_Form.GroupBox) && A_Form.GroupBoxMode == OzA_Form.DisplayMode.ParentLevel && !String.IsNullOrEmpty(A_FormOfParent.GroupBox))
            {
                A_Form.GroupBox = A_FormOfParent.GroupBox;
            }
            if (String.IsNullOrEmpty(A_Form.GroupBox))
            {
                A_Form.GroupBox = A_FormOfParent.GroupBox;
            }
            if (A_FormOfParent.GroupBoxHidden)
            {
                A_Form.GroupBoxHidden = A_FormOfParent.GroupBoxHidden;
            }
        }

        /// <summary>
        /// An empty tab page inherits the parent's. A parent in ThisLevel mode forces its tab page,
        /// even an empty one. The child is then set to ThisLevel, so its own children are forced
        /// onto its resulting page.
        /// </summary>
        private void adjustTabProperties(OzA_Form A_Form, OzA_Form A_FormOfParent)
        {
            if (String.IsNullOrEmpty(A_Form.TabPage))
            {
                A_Form.TabPage = A_FormOfParent.TabPage;
            }
            if (A_FormOfParent.TabpageMode == OzA_Form.DisplayMode.ThisLevel)
            {
                A_Form.TabPage = A_FormOfParent.TabPage;
            }
            A_Form.TabpageMode = OzA_Form.DisplayMode.ThisLevel;
        }

        private void adjustNameProperties(OzA_Form A_Form, OzA_Form A_FormOfParent)
        {
            // Add Name of parent and this
            if (!String.IsNullOrEmpty(A_FormOfParent.Name))
            {
                // Example: parent "Address" and child "City" give "AddressCity", the name that
                // keys InputLines and names the input.
                A_Form.Name = A_FormOfParent.Name + A_Form.Name;
            }
        }

        /// <summary>
        /// Always places the box in the root table, since the property has no tab page.
        /// </summary>
        private void AddToGroupBox(List<OzGPC_TableRow> rows, OzA_Form attribute)
        {
            OzGPC_Table table = FindGroupBox(attribute, FormItems).Content as OzGPC_Table;
            if (table != null)
                AddToTable(rows, table);
        }

        /// <summary>
        /// The target is the root table when tabs are disabled, else the tab page table. When it is
        /// empty, the box is added there; otherwise its rows are scanned for a group box with the
        /// same title, and that box's table receives the rows.
        /// </summary>
        private void AddToGroupAndTabItem(List<OzGPC_TableRow> rows, OzA_Form attribute)
        {
            OzGPC_TabItem tabitem = FindTabItem(attribute, true);
            OzGPC_GroupBox groupbox;
            OzGPC_Table table;
            if (tabitem == null)
            {
                table = FormItems;
                groupbox = FindGroupBox(attribute, table);
            }
            else
            {
                table = tabitem.Content as OzGPC_Table;
                groupbox = FindGroupBox(attribute, table);
            }

            OzGPC_Table parentTable = null;
            if (table.Records.Count == 0)
            {
                if (groupbox != null)
                {
                    table.AddItem(groupbox, "auto", "auto");
                    parentTable = groupbox.Content as OzGPC_Table;
                }
            }
            else
            {
                foreach (OzGPC_TableRow r in table.Records)
                {
                    foreach (OzGPC_TableData d in r.Data)
                    {
                        OzGPC_GroupBox gb = d.Element as OzGPC_GroupBox;
                        if (gb != null && gb.Title.Text == groupbox.Title.Text)
                        {
                            parentTable = (OzGPC_Table)gb.Content;
                            break;
                        }
                    }
                }
            }
            if (parentTable != null) AddToTable(rows, parentTable);
        }

        /// <summary>
        /// Reuses a box registered under the same tab page and title. Otherwise it creates one
        /// titled with the group name and an empty table, adds it as a full-width row to the given
        /// table, and registers it under the tab page key.
        /// </summary>
        private OzGPC_GroupBox FindGroupBox(OzA_Form attribute, OzGPC_Table formItems)
        {
            OzGPC_GroupBox ret = findGroupBox(attribute.TabPage, attribute.GroupBox);
            if (ret == null)
            {
                if (!String.IsNullOrEmpty(attribute.GroupBox))
                {
                    ret = new OzGPC_GroupBox(new OzGPC_Label(attribute.GroupBox), null);
                }
                ret.Content = new OzGPC_Table();
                ret.CSS.IsImportant = null;

                OzGPC_TableRow tr = new OzGPC_TableRow();
                OzGPC_TableData td = new OzGPC_TableData(ret)
                {
                    Colspan = 2
                };
                tr.AddTableData(td);
                formItems.AddRow(tr);

                addToGroupBoxes(attribute.TabPage, ret);
            }
            // Hiding is sticky: one property asking for a hidden box makes the whole box show
            // without its frame.
            if (attribute.GroupBoxHidden && ret.Info != OzGPC_GroupBox.GroupBoxInfo.AlwaysHidden)
            {
                ret.Info = OzGPC_GroupBox.GroupBoxInfo.AlwaysHidden;
            }
            return ret;
        }

        /// <summary>
        /// An empty group name never matches. SingleOrDefault throws if two boxes with the same
        /// title are registered under one key; addToGroupBoxes is only reached after this lookup
        /// fails.
        /// </summary>
        private OzGPC_GroupBox findGroupBox(string tabPageName, string groupBoxName)
        {
            if (string.IsNullOrEmpty(groupBoxName)) return null;
            string key = getTabPageNameKey(tabPageName);
            List<OzGPC_GroupBox> groupBoxes;
            if (!_groupBoxesByTabPageName.TryGetValue(key, out groupBoxes)) return null;
            return groupBoxes.SingleOrDefault(x => x.Title.Text == groupBoxName);
        }

        private void addToGroupBoxes(string tabPageName, OzGPC_GroupBox groupBox)
        {
            string key = getTabPageNameKey(tabPageName);
            List<OzGPC_GroupBox> groupBoxes;
            if (!_groupBoxesByTabPageName.TryGetValue(key, out groupBoxes))
            {
                groupBoxes = new List<OzGPC_GroupBox>();
                _groupBoxesByTabPageName.Add(key, groupBoxes);
            }
            groupBoxes.Add(groupBox);
        }

        /// <summary>
        /// Delegates to the form so both sides compute the same dictionary key for a tab page name,
        /// including an empty one.
        /// </summary>
        private string getTabPageNameKey(string tabPageName)
        {
            return OzGPC_GForm.GetTabPageNameKey(tabPageName);
        }
                
        /// <summary>
        /// Uses a new unnamed factory per call, so no build state is shared between calls.
        /// </summary>
        public static OzGPC_GForm CreateForm(object obj, OzGForm_Style style= null, OzEntityDescription itemDesc=null)
        {
            OzFormFactory factory = new OzFormFactory();
            return factory.Create(obj, style, itemDesc);
        }

        /// <summary>
        /// When false, softwareLicenseCheck returns at once and never raises OnLicenseError.
        /// </summary>
        public static bool LeFogJarni { get; set; }
        internal static event EventHandler<EventArgs> OnLicenseError;
        /// <summary>
        /// Raised with the factory type as sender, since the event is static.
        /// </summary>
        private static void CallOnLicenseError() { OnLicenseError.Raise(typeof(OzFormFactory), EventArgs.Empty); }
        /// <summary>
        /// When LeFogJarni is true, each call raises OnLicenseError with probability one in six:
        /// Next(6) yields 0 to 5 and only 5 triggers it. Create calls this before building
        /// anything.
        /// </summary>
        public static void softwareLicenseCheck(bool test = false)
        {
            if (!LeFogJarni) return;
            if (new Random().Next(6) == 5)
                CallOnLicenseError();
        }
    }
}
