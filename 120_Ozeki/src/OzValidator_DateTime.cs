/*
 * Validates a date/time form value: Validation passes whenever the submitted text parses as a
 * DateTime, and the two descriptions supply the message texts about earliest and latest times.
 */
using System;

namespace Ozeki
{
    public class OzValidator_DateTime : OzValidator
    {
        public override string ShortDescription
        {
            get
            {
                return "Earliest time is greater than latest!";
            }
        }

        public override string LongDescription
        {
            get
            {
                return "Please choose a lesser value for earliest time or a greater value for latest time";
            }
        }

        #region Validation
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            DateTime validated;
            // Parsing uses DateTime.TryParse with the current culture, and errorMessage stays
            // empty whether parsing succeeds or fails.
            return DateTime.TryParse(param.ToString(), out validated);
        }
        #endregion
    }
}
