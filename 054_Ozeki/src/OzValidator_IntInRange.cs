/*
 * Checks that a submitted value, read as an integer, lies between a minimum and a maximum
 * inclusive, both given as attribute parameters. The constructor parses the bounds once.
 * Validation then compares the parsed value against them and returns ShortDescription as the error
 * text on failure.
 */
namespace Ozeki
{
    /// <summary>
    /// Validator for checking if an integer is within a range
    /// </summary>
    public class OzValidator_IntInRange : OzValidator
    {
        #region Variables
        #region Private

        /// <summary>
        /// Container for min and max
        /// </summary>
        private int _min;
        private int _max;

        #endregion
        #endregion
        #region Properties
        /// <summary>
        /// Definition of what This validator means e.g.: "Value is not an email address."
        /// </summary>
        public override string LongDescription
        {
            get
            {
                return "Value out of range. Please use a value between " + _min.ToString() + " and " + _max.ToString();
            }
        }

        /// <summary>
        /// Short description of this validator that will be presented to the user. e.g.: "Not a valid email address"
        /// </summary>
        public override string ShortDescription
        {
            get
            {
                // Both descriptions embed the current bounds; for example, 1 and 86400 give
                // "Please use a value between 1 and 86400".
                return "Please use a value between " + _min.ToString() + " and " + _max.ToString();
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// OzValidator_IntInRange Constructor
        /// </summary>
        /// <param name="range">Minimum value followed by maximum value</param>
        public OzValidator_IntInRange(params object[] range)
        {
            // The first two params entries are read as the minimum and maximum through ToString,
            // so boxed ints and numeric strings both parse. Fewer than two entries throws.
            _min = 0;
            int.TryParse(range[0].ToString(), out _min);
            _max = 1000;
            int.TryParse(range[1].ToString(), out _max);
        }
        #endregion

        #region Methods
        #region Protected


        /// <summary>
        /// Validation function
        /// </summary>
        /// <param name="request">An HTTP request</param>
        /// <param name="sender">The object that requsted the validation</param>
        /// <param name="param">The parameters that are tested by this validator if it has any assigned. This can be used as an argument for the validating function.</param>
        /// <param name="errorMessage">An error message containing the cause of the validation failure if any.</param>
        /// <returns>True if validation passes</returns>
        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            int val;
            // A value that does not parse becomes 0, because TryParse sets its out argument to 0
            // on failure. Such a value passes only when 0 lies within the range.
            int.TryParse(param.ToString(), out val);
            // Bounds are inclusive: with 1 and 86400, the values 0 and 86401 fail while 1 and
            // 86400 pass.
            if (val < _min || val > _max)
            {
                errorMessage = ShortDescription;
                return false;
            }
            return true;
        }
        #endregion
        #endregion
    }
}
