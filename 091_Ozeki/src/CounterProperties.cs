/*
 * Reads, writes and removes the counter-increment and counter-reset keys of a shared CSSGenerator,
 * passing text through unchanged in both directions.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class CounterProperties : CSSProperties<CounterPropertiesEnum>
    {
        public CounterProperties(CSSGenerator css) : base(css) { }

        public string CounterIncrement
        {
            set { CSS.Add("counter-increment", value); }
            get { return CSS.GetProperty("counter-increment"); }
        }

        public string CounterReset
        {
            set { CSS.Add("counter-reset", value); }
            get { return CSS.GetProperty("counter-reset"); }
        }

        /// <summary>
        /// Maps each handled enum member to its CSS key; a member without a case leaves the
        /// generator untouched.
        /// </summary>
        public override void RemoveCSS(CounterPropertiesEnum propertyName)
        {
            switch (propertyName)
            {
                case CounterPropertiesEnum.CounterIncrement:
                    CSS.Remove("counter-increment");
                    break;
                case CounterPropertiesEnum.CounterReset:
                    CSS.Remove("counter-reset");
                    break;

            }
        }
    }

}
