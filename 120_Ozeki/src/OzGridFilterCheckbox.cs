using System;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Grid filter checkbox: while it is checked only the rows that match its condition are
    /// listed; unchecked it adds no condition. Its changes list the grid again. The conditions
    /// of several checked boxes all apply.
    /// </summary>
    public class OzGridFilterCheckbox<T> : OzGPC_CheckBox where T : OzManagedItem, new()
    {
        private readonly OzItemFilter<T> _filter;
        private readonly Expression<Func<T, bool>> _condition;
        private bool _applied;

        public event EventHandler OnFilterChanged;

        public OzGridFilterCheckbox(OzItemFilter<T> filter, string label, Expression<Func<T, bool>> condition, bool isChecked)
            : base(label, isChecked)
        {
            _filter = filter;
            _condition = condition;
            apply();
            OnInputValueChanged += (sender, e) => changed();
            OnChecked += (sender, e) => changed();
            OnUnChecked += (sender, e) => changed();
        }

        private void changed()
        {
            if (apply())
                OnFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Puts the condition into the item filter or takes it out, as the box is checked; true if
        /// that changed the filter.
        /// </summary>
        private bool apply()
        {
            if (Checked == _applied)
                return false;
            if (Checked)
                _filter.Add(_condition);
            else
                _filter.Remove(_condition);
            _applied = Checked;
            return true;
        }
    }
}
