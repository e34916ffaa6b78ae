/*
 * Pairs a check box with a combo box in one component and reports a single CheckChanged event
 * carrying the checked state and the combo's current value. The two child controls are held both
 * in private fields, which own the event subscriptions, and in the model, which renders them and
 * exposes them to child indexing. Any change of the combo value ticks the check box. The file also
 * defines the event arguments and a small named-predicate holder.
 */
using System;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Event data for CheckChanged: IsChecked and Type are fixed at construction, Type being the
    /// combo value at that moment; the constructor does not set Selection.
    /// </summary>
    public class OzCheckChangedArgs : EventArgs
    {
        public OzGridSelection Selection { get; set; }
        public bool IsChecked { get; private set; }
        public string Type { get; private set; }

        public OzCheckChangedArgs(bool isCheck, string type)
        {
            this.IsChecked = isCheck;
            this.Type = type;
        }
    }

    /// <summary>
    /// Pairs a predicate with a display name; Type starts as Page and can be changed afterwards.
    /// </summary>
    public class CustomPredicate<T>
    {
        public Predicate<T> Predicate { get; private set; }
        public PredicateType Type { get; set; }
        public string Name { get; private set; }

        public CustomPredicate(Predicate<T> predicate, string name)
        {
            this.Predicate = predicate;
            this.Name = name;
            this.Type = PredicateType.Page;
        }
    }

    



    [OzA_Model(typeof(OzGPC_CheckCombo_Model), "CheckCombo")]
    public class OzGPC_CheckCombo : OzGPC
    {
        private OzGPC_CheckDiv _check;
        private OzGPC_ComboBox _combo;

        public event EventHandler<OzCheckChangedArgs> CheckChanged;

        private void OnCheckChanged(bool flag, string value)
        {
            CheckChanged.Raise(this, new OzCheckChangedArgs(flag, value));
        }

        /// <summary>
        /// Returns null when the base model is of another type; AddOption tests for that case.
        /// </summary>
        public OzGPC_CheckCombo_Model Model
        {
            get
            {
                if (base.Model is OzGPC_CheckCombo_Model)
                {
                    return (OzGPC_CheckCombo_Model)base.Model;

                }
                return null;
            }
        }

        public OzGPC_CheckDiv Check
        {
            get { return Model.Check; }
            set { Model.Check = value; }
        }

        public OzGPC_ComboBox Combo
        {
            get { return Model.Combo; }
            set { Model.Combo = value; }
        }


        /// <summary>
        /// Replaces the base head elements instead of extending them, so only Input.css is
        /// requested.
        /// </summary>
        protected override System.Collections.Generic.List<OzHtmlHead> HeadElements()
        {
            return new System.Collections.Generic.List<OzHtmlHead>()
            {
                new OzHtmlHead_CSS("Input.css")
            };
        }

        public OzGPC_CheckCombo(OzGPC_CheckDiv check, OzGPC_ComboBox combo)
        {
            _check = check;

            _check.OnChecked += Check_Checked;
            _check.OnUnChecked += Check_UnChecked;

            _combo = combo;
            _combo.OnInputValueChanged += combo_InputValueChange;

            this.Model.Check = _check;
            this.Model.Combo = _combo;

            this.Class = "CheckCombo";
        }

        /// <summary>
        /// Any change of the combo value ticks the check box; the event arguments are not read.
        /// </summary>
        private void combo_InputValueChange(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            this.Check.Check();
        }

        /// <summary>
        /// Handlers are detached before the children are disposed, then the model's Check and Combo
        /// are cleared, and the base is disposed last. All of this runs under SYNC, with IsDisposed
        /// checked again inside the lock.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed) return;

            lock (this.SYNC)
            {
                if (this.IsDisposed) return;

                if (_check != null)
                {
                    _check.OnChecked -= Check_Checked;
                    _check.OnUnChecked -= Check_UnChecked;
                    _check.Dispose();
                    _check = null;
                }

                if (_combo != null)
                {
                    _combo.OnInputValueChanged -= combo_InputValueChange; 
                    _combo.Dispose();
                    _combo = null;
                }

                if(this.Check != null)
                {
                    this.Check.Dispose();
                    this.Check = null;
                }

                if(this.Combo != null)
                {
                    this.Combo.Dispose();
                    this.Combo = null;
                }

                base.Dispose();
            }
        }

        private void Check_UnChecked(object sender, EventArgs e)
        {
            // The combo value is read at the moment of the change, so listeners get the selection
            // that was current when the box was ticked or unticked.
            string type = Combo.Value;

            OnCheckChanged(false, type);

        }

        private void Check_Checked(object sender, EventArgs e)
        {
            string type = Combo.Value;

            OnCheckChanged(true, type);

        }

        public void AddOption(OzGPC_Option option)
        {
            if (option != null && this.Model != null)
            {
                this.Model.Combo.AddOption(option);
            }
        }
    }

    public class OzGPC_CheckCombo_Model : OzGPC_Model
    {
        public OzGPC_CheckDiv Check { get; set; }
        public OzGPC_ComboBox Combo { get; set; }

        /// <summary>
        /// Visits Check, then Combo, and stops at the first child for which the search returns
        /// true.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {

            if (this.IndexChildren(this.Check, function))
            {
                return true;
            }

            if (this.IndexChildren(this.Combo, function))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces an outer div carrying ID, class, enabled state, visibility, CSS and script,
        /// with the check box and the combo rendered inside Check and Combo divs in that order.
        /// </summary>
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder html = new StringBuilder();

            html.Append("<div id=\"").Append(this.ID).Append("\"");
            Append(html, this.Class);
            Append(html, this.Enabled);
            Append(html, this.Visibility);
            Append(html, this.CSS);
            Append(html, this.JS);
            html.Append("><div class=\"Check\">");
            Append(html, this.Check, req);
            html.Append("</div><div class=\"Combo\">");
            Append(html, this.Combo, req);
            html.Append("</div></div>");

            return html.ToString();
        }
    }
}
