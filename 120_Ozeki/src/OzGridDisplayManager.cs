using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Display settings of a grid: title, search box, page size and which parts are shown. Init
    /// takes the defaults from the entity's list header attribute and puts the search box into the
    /// grid model; typing in it raises OnSearchTextChanged.
    /// </summary>
    public class OzGridDisplayManager<T> : IDisposable where T : OzManagedItem, new()
    {
        private OzGPC_Grid_Model _model;
        private OzGPC_TextBox _search;
        private OzVisibility _removeVisible = OzVisibility.Visible;

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnSearchTextChanged;

        public int ItemsPerPage { get; set; } = 100;

        public bool MultiSelect { get; set; } = true;

        public OzVisibility CheckboxColumnVisible { get; set; } = OzVisibility.Visible;

        public bool OrderColumnVisible { get; set; }

        public bool? HideColumnHeaders { get; set; }

        public OzFormViewMode ViewStyle { get; set; }

        /// <summary>
        /// Property names left out of the columns; null leaves none out.
        /// </summary>
        public List<string> IgnoreProperties { get; set; }

        /// <summary>
        /// When set, only these properties become columns.
        /// </summary>
        public List<string> RequiredProperties { get; set; }

        public OzGPC Title
        {
            get { return _model?.Title; }
            set
            {
                if (_model != null) _model.Title = value;
            }
        }

        /// <summary>
        /// Shows or hides the delete button of the grid footer.
        /// </summary>
        public OzVisibility RemoveVisible
        {
            get { return _removeVisible; }
            set
            {
                _removeVisible = value;
                if (_model?.Delete != null) _model.Delete.Visibility = value;
            }
        }

        /// <summary>
        /// The header line with title, actions, filters and search.
        /// </summary>
        public OzVisibility HeadVisibility
        {
            get { return _model?.HeaderNotVisible == true ? OzVisibility.Hidden : OzVisibility.Visible; }
            set
            {
                if (_model != null) _model.HeaderNotVisible = value != OzVisibility.Visible;
            }
        }

        public void Init(OzGPC_Grid_Model model, OzEntityDescription entityDescription)
        {
            _model = model;
            var header = entityDescription?.Attribute<OzA_ListHeader>() ?? new OzA_ListHeader();
            ItemsPerPage = header.ItemsPerPage > 0 ? header.ItemsPerPage : 100;
            MultiSelect = header.MultiSelect;
            CheckboxColumnVisible = header.CheckBoxVisible;
            OrderColumnVisible = header.OrderColumn;
            _removeVisible = header.RemoveVisible;
            if (header.HeadVisible != OzVisibility.Visible) HeadVisibility = header.HeadVisible;

            _search = new OzGPC_TextBox("Search", "", "Search...");
            _search.Class = "TextBox GridSearchBox";
            _search.JS.Script.InitScript(OzScriptType.OnKeyUp);
            _search.JS.Script.OnKeyUp.Function = new OzJSFunction("clientAction(this.id, 'ca=OnKeyUp&Text=' + encodeURIComponent(this.value));");
            _search.OnInputValueChanged += Search_OnInputValueChanged;
            model.Search = _search;
        }

        private void Search_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            OnSearchTextChanged.Raise(this, e);
        }

        /// <summary>
        /// The search box is shown in the grid header.
        /// </summary>
        public bool SearchInputEnabled
        {
            get { return _model?.Search != null; }
            set
            {
                if (_model != null) _model.Search = value ? _search : null;
            }
        }

        /// <summary>
        /// The title is HTML (a grid's plural type name may be a link, as the Robot Developer's
        /// "Connections").
        /// </summary>
        public void SetTitleLabel(string text)
        {
            var label = new OzGPC_Label(text, OzGPC_Label.ContentMode.Html);
            label.Class = "GridTitle";
            Title = label;
        }

        /// <summary>
        /// Removes the search box, e.g. when another grid's search drives this one.
        /// </summary>
        public void SearchTextDispose()
        {
            if (_search == null) return;
            _search.OnInputValueChanged -= Search_OnInputValueChanged;
            _search.Dispose();
            _search = null;
            if (_model != null) _model.Search = null;
        }

        public void Dispose()
        {
            SearchTextDispose();
            _model = null;
        }
    }
}
