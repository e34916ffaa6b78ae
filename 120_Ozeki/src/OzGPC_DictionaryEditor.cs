/*
 * Holds two dictionary editors. OzGPC_Dictionary shows one row control per pair, followed by a
 * blank entry row whose button reads "Add". Filling that row and clicking Add relabels its button
 * "X" and appends a new blank row, and clicking "X" removes that row. Its TryParse turns the text
 * boxes into a new ConcurrentDictionary. OzGPC_DictionaryEditor lays pairs out as table rows:
 * simple value types get one editor control per key, built through an OzFormFactory, and class
 * values get a full nested form per key inside a group box. Its TryParse validates posted values
 * against per-key input data, or runs each nested form's modify handler, and records the result in
 * State.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Editor of a dictionary (key-value pairs), always can be empty, has an add button,
    /// can add new key-value pairs, which can be removed, on post will be read into a
    /// new dictionary, which can have key-value pairs added or removed, or edited.
    /// </summary>
    public class OzGPC_Dictionary<TKey, TValue> : OzGPC_List, IOzInputCollection, IName
    {
        public OzGPC_Dictionary()
        {
            
        }

        public string Name { get; set; }

        private OzPropertyTreeItem _ex;
        /// <summary>
        /// Does nothing unless item is an IDictionary with the same key and value types. Otherwise
        /// it clears the rows, adds one removable row per pair, and then adds one blank Add row.
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            IDictionary<TKey, TValue> dictionary = item as IDictionary<TKey, TValue>;
            if (dictionary == null)
                return;
            
            // Kept because AddTemp, which the click handler calls later, has no tree item of its
            // own.
            _ex = ex;

            Clear(true);
            foreach(KeyValuePair<TKey, TValue> pair in dictionary)
                InitKeyvaluePairEditor(pair, ex, true);
            
            AddTemp();
        }
        

        private OzGPC_DictionaryItem<TKey, TValue> AddTemp()
        {
            // The default pair has null key and value for reference types and zero for numeric
            // types. Passing false gives the row the Add label.
            return InitKeyvaluePairEditor(new KeyValuePair<TKey, TValue>(), _ex, false);
        }
        

        /// <summary>
        /// flag true marks a row holding an existing pair, with an "X" button; false marks the
        /// blank entry row, with an "Add" button. Every row's button goes to the same handler, so
        /// the button label is what tells the handler which action to take.
        /// </summary>
        private OzGPC_DictionaryItem<TKey, TValue> InitKeyvaluePairEditor(KeyValuePair<TKey, TValue> pair, OzPropertyTreeItem ex, bool flag)
        {
            OzGPC_DictionaryItem<TKey, TValue> dictionaryItem = CreateItem();
            dictionaryItem.SetValue(pair, ex);
            dictionaryItem.PushButton.JS.OnClick += JS_OnClick;
            
            if (flag)
            {
                dictionaryItem.PushButton.Label = "X";
            }
            else
            {
                dictionaryItem.PushButton.Label = "Add";       
            }
            
            Add(dictionaryItem);
            return dictionaryItem;
        }
        

        /// <summary>
        /// The row control of one pair.
        /// </summary>
        protected virtual OzGPC_DictionaryItem<TKey, TValue> CreateItem()
        {
            return new OzGPC_DictionaryItem<TKey, TValue>();
        }

        /// <summary>
        /// The clicked button's label picks the action: "X" removes the row that owns the button,
        /// and any other label is handled as Add. Rows are found by matching their button ID.
        /// </summary>
        void JS_OnClick(object? sender, OzAjaxUpdateArgs e)
        {
            var button = sender as OzGPC_Button;
            if (button.Label == "X")
            {
                var dictionaryItem = ItemsCopy.FirstOrDefault(x => (x as OzGPC_DictionaryItem<TKey, TValue>).PushButton.ID == button.ID) as OzGPC_DictionaryItem<TKey, TValue>;
                if (dictionaryItem != null)
                {
                    Remove(dictionaryItem.ID);
                    Remove(dictionaryItem, true);
                }
                
                return;
            }
            
            var dictionaryItem2 = ItemsCopy.FirstOrDefault(x => (x as OzGPC_DictionaryItem<TKey, TValue>).PushButton.ID == button.ID) as OzGPC_DictionaryItem<TKey, TValue>;
            if (dictionaryItem2 == null)
                return;

            // A blank row with an empty key or empty value is ignored. Its button keeps the Add
            // label and no new row appears.
            if (string.IsNullOrEmpty(dictionaryItem2.KeyValuePair.TextBoxKey.Value) ||
                string.IsNullOrEmpty(dictionaryItem2.KeyValuePair.TextBoxValue.Value))
            {
                return;
            }

            // Relabelling turns the filled blank row into a normal removable row. A fresh blank
            // row is then appended and the control is redrawn.
            button.Label = "X";
            AddTemp();
            this.Refresh();
        }


        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            
        }

        
        /// <summary>
        /// Rows with an empty key or value, including the trailing blank row, are skipped. Text is
        /// converted with Convert.ChangeType, so "3" becomes 3 when TKey is int, and a conversion
        /// that fails throws. If two rows share a key, the last one wins. Returns true whenever no
        /// exception occurs.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object? sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to,
            List<OzInvalidValue>? invalidValues)
        {
            var dict = new ConcurrentDictionary<TKey, TValue>();
            
            foreach (var item in ItemsCopy)
            {
                if (item is OzGPC_DictionaryItem<TKey, TValue> dictionaryItem)
                {
                    var key = dictionaryItem.KeyValuePair.TextBoxKey.Value;
                    var value = dictionaryItem.KeyValuePair.TextBoxValue.Value;
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        TKey okey = (TKey)Convert.ChangeType(key, typeof(TKey));
                        TValue ovalue = (TValue)Convert.ChangeType(value, typeof(TValue));
                        dict[okey] = ovalue;
                    }
                }
            }

            to = dict;
            return true;
        }


        /// <summary>
        /// The check is repeated under SYNC so that concurrent calls dispose only once. Each row's
        /// button handler is unhooked before the row is disposed, and the base list is disposed
        /// last.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                
                foreach (var item in ItemsCopy)
                {
                    if (item is OzGPC_DictionaryItem<TKey, TValue> dictionaryItem)
                    {
                        dictionaryItem.PushButton.JS.OnClick -= JS_OnClick;
                        dictionaryItem.Dispose();
                    }
                }
                base.Dispose();
            }
        }
    }
    
    /// <summary>
    /// Table-based editor. The control type given to the constructor edits each value when the
    /// value type is simple.
    /// </summary>
    public class OzGPC_DictionaryEditor<TK, TV> : OzGPC_Table, IInput, IName, IOzInputCollection
    {
        private Type keyType = typeof(TK);
        private Type valueType = typeof(TV);
        
        
        /// <summary>
        /// Control type created once per key in the simple-value branch of Set. The default
        /// constructor makes it OzGPC_TextBox.
        /// </summary>
        private Type _editorType;
        

        /// <summary>
        /// Single instance made in the constructor. TryParse uses it to parse every posted value.
        /// </summary>
        private OzGPC editor;

        /// <summary>
        /// Outcome of the last parse. When it was Invalid, the next successful parse first removes
        /// the invalid markers from Editors.
        /// </summary>
        private OzGFormState State;
        
        /// <summary>
        /// forms, if used
        /// </summary>
        public List<OzGPC_GForm> Forms { get; set; }


        /// <summary>
        /// Key of dictionary must be string
        /// </summary>
        public ConcurrentDictionary<string, OzGForm_InputData> Editors { get; set; }
        
        private Dictionary<TK, TV> _value;
        public Dictionary<TK, TV> Value
        {
            get => _value;
            set
            {
                _value = value;
                // The tree item gets an empty FormAttr, which the simple-value branch of Set
                // labels with each key.
                Set(value, new OzPropertyTreeItem(null, null) { FormAttr = new OzA_Form("") });
            }
        }

        /// <summary>
        /// Passes a null tree item to the two-argument overload.
        /// </summary>
        public void SetValue(object value)
        {
            SetValue(value, null);
        }
        
        /// <summary>
        /// A Dictionary&lt;TK, TV&gt; is shown as it is, with the given tree item. Any other value
        /// is converted with Convert.ChangeType and set through Value. If the conversion throws,
        /// Value becomes null, which Set ignores.
        /// </summary>
        public void SetValue(object value, OzPropertyTreeItem ex)
        {
            if (value is Dictionary<TK, TV>)
            {
                _value = value as Dictionary<TK, TV>;
                Set(_value, ex);
            }
            else
            {
                try
                {
                    Value = (Dictionary<TK, TV>)Convert.ChangeType(value, typeof(Dictionary<TK, TV>));
                }
                catch (Exception e)
                {
                    Value = null;
                }
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// A null dictionary leaves the table untouched. Otherwise existing records are cleared,
        /// rows are built for every pair, and all rows are added in one batch.
        /// </summary>
        public void Set(IDictionary<TK, TV> items, OzPropertyTreeItem ex)
        {
            if(items == null)
                return;

            if(Records != null)
                Records.Clear();

            var type = items.GetType();

            List<OzGPC_TableRow> trs = new List<OzGPC_TableRow>();
            
            // Value types, which include enums and structs, and strings take the per-key editor
            // path. Other classes get nested forms. Any type that is neither returns with no rows.
            if (valueType.IsPrimitive || valueType.IsValueType || valueType == typeof(string))
            {
                var name = "";
                // The parent's form name becomes a prefix. With name "cfg" and key 7, the input is
                // named "cfg7".
                if (ex.FormAttr != null)
                    name = ex.FormAttr.Name;
                var form = new OzFormFactory(name);
                foreach (var item in items)
                {
                    var editor = Activator.CreateInstance(_editorType) as OzGPC;

                    var input = editor as IInput;
                    if (input != null)
                    {
                        string key = item.Key.ToString();
                        input.Name = name + key;
                        
                        // The shared FormAttr is overwritten with each key so that CreateTRs
                        // labels the row by key. The original name is put back after the loop.
                        ex.FormAttr.Label = key;
                        ex.FormAttr.Name = key;

                        // Collection editors get no value here.
                        if (!(editor is IOzInputCollection))
                        {
                            input.SetValue(item.Value);
                        }
                    }

                    form.AttachFormAttrOfParent(ex);
                    var trs2 = form.CreateTRs(editor, ex);
                    trs.AddRange(trs2);
                }

                AddRows(trs);
                // The input lines gathered by the factory become Editors, which TryParse later
                // looks up by key text.
                Editors = form.InputLines;
                ex.FormAttr.Name = name;
            }
            else
            {
                if(!valueType.IsClass)
                    return;
                
                OzGForm_Style style = new OzGForm_Style();
                style.DisplayStyle = OzFormStyle.FullForm;
                foreach (var item in items)
                {
                    string key = item.Key.ToString();

                    // Each class value gets its own factory, named by the key plus this editor's
                    // Name. The form itself is named by the key so TryParse can find it in Forms.
                    OzFormFactory form = new OzFormFactory(key + Name);
                    OzGPC_GForm gForm = form.Create(item.Value, style, null);
                    gForm.Name = key;
                    Forms.Add(gForm);
                    OzGPC_GroupBox groupBox = new OzGPC_GroupBox(key, gForm);
                    OzGPC_TableRow tr = new OzGPC_TableRow();
                    OzGPC_TableData td2 = new OzGPC_TableData(groupBox);
                    tr.AddTableData(td2);
                    trs.Add(tr);
                }
                AddRows(trs);
            }
        }
        
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }


        /// <summary>
        /// Returns false and sets State to Invalid when obj is not a Dictionary&lt;TK, TV&gt;, or
        /// when any step throws. In the throwing case, to still holds obj.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object? sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflect, out object? to, List<OzInvalidValue> invalidValues)
        {
            var items = obj as Dictionary<TK, TV>;
            to = items;
            
            if (items != null)
            {
                var dict = from;
                try
                {
                    if (valueType.IsEnum)
                    {
                        foreach (var item in dict)
                        {
                        }
                    }
                    else if (valueType.IsPrimitive || valueType.IsValueType || valueType == typeof(string))
                    {
                        // reflect.GeneratedInput must hold an OzGForm_InputData whose Input is
                        // this editor type. Otherwise the cast chain throws and the catch below
                        // reports invalid.
                        var editors = ((reflect.GeneratedInput as OzGForm_InputData).Input as OzGPC_DictionaryEditor<TK, TV>).Editors;

                        // Only keys already in the dictionary are read, and posted fields are
                        // matched by key text. Keys with no posted value, or a value the editor
                        // cannot parse, are left out of newS.
                        Dictionary<TK, object> newS = new Dictionary<TK, object>();
                        foreach (var item in items)
                        {
                            string value = String.Empty;
                            if (dict.TryGetValue(item.Key.ToString(), out value))
                            {
                                object ovalue = null;
                                var input = editor as IInput;
                                if (input != null && input.TryParse(request, sender, value, out ovalue))
                                {
                                    newS.Add(item.Key, ovalue);
                                }
                            }
                        }
                        
                        // Each parsed value is checked against its key's own input data. That
                        // input data is swapped into reflect.GeneratedInput for the check and
                        // restored afterwards. Valid values are written into items at once, even
                        // when a later key fails.
                        bool isValid = true;
                        List<OzInvalidValue> invalidValuesSaved = new List<OzInvalidValue>();
                        foreach (var item in newS)
                        {
                            var value = Convert.ChangeType(item.Value, typeof(TV));
                            OzInvalidValue invalid = null;
                            var key = item.Key.ToString();
                            OzGForm_InputData inputData = null;
                            if (editors.TryGetValue(key, out inputData))
                            {
                                var currInput = (reflect.GeneratedInput as OzGForm_InputData);
                                reflect.GeneratedInput = inputData;
                                if (OzValueUpdater.IsValid(request, sender, value, reflect, out invalid))
                                {
                                    items[item.Key] = (TV) value;
                                }
                                else
                                {
                                    isValid = false;
                                    invalidValuesSaved.Add(invalid);
                                }
                                reflect.GeneratedInput = currInput;
                            }
                        }

                        if (!isValid)
                        {
                            State = OzGFormState.Invalid;
                            to = null;
                            return false;
                        }
                        
                        // Leaving the invalid state clears the invalid markers from Editors before
                        // State becomes Valid.
                        if (State == OzGFormState.Invalid)
                            OzGPC_GForm.RemoveInvalid(Editors);
                        State = OzGFormState.Valid;
                        to = items;
                        return true;
                    }
                    else
                    {
                        // Each nested form is found in Forms by key and handles the posted fields
                        // through its modify callback, using an empty session. Every form runs
                        // even after one fails, and any single failure makes the whole result
                        // invalid.
                        OzValueUpdater valueUpdater = new OzValueUpdater();
                        OzGForm_Style style = new OzGForm_Style();
                        style.DisplayStyle = OzFormStyle.FullForm;
                        var gpcDict = (reflect.GeneratedInput as OzGForm_InputData).Input as OzGPC_DictionaryEditor<TK, TV>;

                        if (gpcDict != null)
                        {
                            bool isValid = true;
                            foreach(var item in items)
                            {
                                var tempName = item.Key.ToString();
                                var form = gpcDict.Forms.SingleOrDefault(x => x.Name == tempName);
                                var isSuccess = form.CallOnModify(new OzAjaxUpdateArgs(OzHttpSession.Empty, dict, new OzHttpResp()));
                                

                                if (!isSuccess)
                                {
                                    isValid = false;
                                }
                            }
                            
                            if (!isValid)
                            {
                                State = OzGFormState.Invalid;
                                to = null;
                                return false;
                            }
                            
                        }
                        // When the generated input is not this editor type, no form runs and the
                        // parse succeeds with items unchanged.
                        State = OzGFormState.Valid;
                        to = items;
                        return true;
                    }
                    
                }
                catch (Exception)
                {
                    State = OzGFormState.Invalid;
                    return false;
                }
            }

            State = OzGFormState.Invalid;
            return false;
        }
        

        /// <summary>
        /// Parsing a single string is not supported. It hands the input back and returns false.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object? sender, string from, out object? to)
        {
            to = from;
            return false;
        }
        
        /// <summary>
        /// Uses a text box as the default value editor.
        /// </summary>
        public OzGPC_DictionaryEditor() : this(typeof(OzGPC_TextBox))
        {
        }
        
        /// <summary>
        /// editorGPCType needs a parameterless constructor, because one instance is kept in editor
        /// and Set creates further instances per key.
        /// </summary>
        public OzGPC_DictionaryEditor(Type editorGPCType)
        {
            _editorType = editorGPCType;
            editor = Activator.CreateInstance(_editorType, null) as OzGPC;
            Forms = new List<OzGPC_GForm>();
            Editors = new ConcurrentDictionary<string, OzGForm_InputData>();
        }

        /// <summary>
        /// Builds rows at once with an empty form attribute, so the inputs get no name prefix.
        /// </summary>
        public OzGPC_DictionaryEditor(IDictionary<TK, TV> elements) : this()
        {
            Set(elements, new OzPropertyTreeItem(null, null) { FormAttr = new OzA_Form("") });
        }
    }
}
