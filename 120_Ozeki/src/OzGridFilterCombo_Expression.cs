using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Grid filter combo whose options are conditions on the rows: choosing one lists only the rows
    /// that match it, the empty first option (labelled nullOption) lists all. Subclasses add their
    /// options in FillOptions with AddOption(label, condition); OnFilterMethod applies the chosen
    /// one to the grid's item filter.
    /// </summary>
    public class OzGridFilterCombo_Expression<T> : OzGPC_ComboBox<Expression<Func<T, bool>>> where T : OzManagedItem, new()
    {
        private readonly OzItemFilter<T> _filter;
        private Expression<Func<T, bool>> _applied;

        public event EventHandler OnFilterChanged;

        public OzGridFilterCombo_Expression(OzItemFilter<T> filter, string nullOption) : base("", nullOption)
        {
            _filter = filter;
            AddNullOption();
            SetSelectedOption(0);
            OnInputValueChanged += (sender, e) => OnFilterMethod();
        }

        public OzGPC_Option AddOption(string label, Expression<Func<T, bool>> condition)
        {
            List<OzGPC_Option> options = Options;
            int count;
            lock (options)
                count = options.Count;
            return AddOption(new OzGPC_Option(label, "filter" + count, condition));
        }

        /// <summary>
        /// Puts the condition of the chosen option into the item filter in place of the previous one.
        /// </summary>
        protected virtual void OnFilterMethod()
        {
            if (_applied != null)
                _filter.Remove(_applied);
            _applied = Value;
            if (_applied != null)
                _filter.Add(_applied);
            OnFilterChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
