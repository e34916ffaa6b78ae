/*
 * A button that clears the log of the object last passed to SetValue. Until such an object is set,
 * a click does nothing. Each click returns Kill.
 */
namespace Ozeki
{
    internal class OzGPC_Button_LogReset : OzGPC_Button, IInput, IName
    {
        OzC _c;

        #region Constructors

        public OzGPC_Button_LogReset() : base("Clear log")
        {
        }


        #endregion Constructors


        #region Methods

        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            if (_c != null)
                OzLogger.Reset(_c.LogSource);

            return OzEventPropagation.Kill;
        }

        #endregion Methods

        #region Properties

        public string Name { get; set; }

        #endregion Properties

        #region IInput implementation

        public void SetValue(object value)
        {
            OzC c = value as OzC;
            // Casting to object compares references, skipping any overloaded == on OzC. A value
            // that is not an OzC is ignored and the earlier one is kept.
            if ((object)c == null)
                return;

            _c = c;
        }

        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            // The raw string is passed back unchanged, so parsing always succeeds.
            to = from;
            return true;
        }

        #endregion IInput implementation
    }
}
