/*
 * Combo box of fixed retention periods, used as the editor for the file exchange config's TimeSpan
 * property. FillOptions ignores its filter and adds ten preset options ranging from one hour to
 * one year. Each option's key is the string form of its TimeSpan's hash code, and
 * ConvertValueToString builds keys the same way. As a result, a stored value lines up with an
 * option only when it equals one of the presets.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGPC_CleanupIntervalCombo : OzGPC_ComboBox<TimeSpan>
    {
        public OzGPC_CleanupIntervalCombo()
        {

        }
        public OzGPC_CleanupIntervalCombo(string name, string nullOptionName = null)
            :
            base(name, nullOptionName)
        {


        }
        /// <summary>
        /// The filter parameter is ignored; every preset is always added, in the listed order.
        /// </summary>
        protected override void FillOptions(Expression<Func<TimeSpan, bool>> filter = null)
        {
            foreach (OzGPC_Option item in DefaultOptions())
            {


                this.AddOption(item);

            }
        }

        private List<OzGPC_Option> DefaultOptions()
        {
            return new List<OzGPC_Option>()
            {
                CreateOption(TimeSpan.FromHours(1),"1 hour"),
                CreateOption(TimeSpan.FromHours(5),"5 hours"),
                CreateOption(TimeSpan.FromDays(1),"1 day"),
                CreateOption(TimeSpan.FromDays(3),"3 days"),
                CreateOption(TimeSpan.FromDays(7),"1 week"),
                CreateOption(TimeSpan.FromDays(30),"1 month"),
                CreateOption(TimeSpan.FromDays(60),"2 months"),
                CreateOption(TimeSpan.FromDays(90),"3 months"),
                CreateOption(TimeSpan.FromDays(180),"6 months"),
                CreateOption(TimeSpan.FromDays(365),"1 year")
            };
        }

        private OzGPC_Option CreateOption(TimeSpan value, string label)
        {
            // The key string comes from the hash code and must match what ConvertValueToString
            // produces for the same TimeSpan.
            var option = new OzGPC_Option(label, value.GetHashCode().ToString(), false);
            // The TimeSpan itself is kept on the option so a selection can yield the value rather
            // than the key.
            option.Object = value;
            return option;
        }
        
        protected override string ConvertValueToString(TimeSpan value)
        {
            return value.GetHashCode().ToString();
        }
    }
}
