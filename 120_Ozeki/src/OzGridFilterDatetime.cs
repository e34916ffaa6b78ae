using System;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Grid filter with a date picker: GetExpression turns the picked date (Value) into the
    /// condition the rows must meet (e.g. "from" or "to" a date). The condition is kept in the
    /// grid's item filter and replaced whenever the date changes; OnFilterChanged tells the grid
    /// to list again.
    /// </summary>
    public abstract class OzGridFilterDatetime<T> : OzGPC_List where T : OzManagedItem, new()
    {
        private Expression<Func<T, bool>> _expression;
        private OzGPC_DateTimePicker _picker;

        public event EventHandler OnFilterChanged;

        protected OzItemFilter<T> Filter { get; private set; }

        protected OzGridFilterDatetime(OzItemFilter<T> filter)
        {
            Filter = filter;
            Class = "GridFilterDatetime";
            _picker = new OzGPC_DateTimePicker(DateTimeType.Date);
            _picker.OnInputValueChanged += Picker_OnInputValueChanged;
            Add(_picker);
        }

        public DateTime Value
        {
            get { return _picker.Value; }
            set { _picker.Value = value; }
        }

        protected abstract Expression<Func<T, bool>> GetExpression();

        /// <summary>
        /// Puts the condition of the current date in the item filter in place of the previous one;
        /// with update the grid is told to list again.
        /// </summary>
        protected void OnFilterMethod(bool update = true)
        {
            if (_expression != null)
            {
                Filter.Remove(_expression);
            }
            _expression = GetExpression();
            Filter.Add(_expression);
            Filter.Start = 0;
            if (update)
            {
                OnFilterChanged.Raise(this, EventArgs.Empty);
            }
        }

        private void Picker_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<DateTime> e)
        {
            OnFilterMethod();
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (_picker != null)
                {
                    _picker.OnInputValueChanged -= Picker_OnInputValueChanged;
                }
                base.Dispose();
            }
        }
    }
}
