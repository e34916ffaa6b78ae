namespace Ozeki
{
    /// <summary>Let you use custom made tab control, carries the selected tab index.</summary>
    public class OzTabControlEventArgs : OzAjaxUpdateArgs
    {
        public int SelectedIndex { get; private set; }

        public OzTabControlEventArgs(OzHttpRequestParams request, int selectedIndex) : base(request)
        {
            this.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// For events raised without a client request; the base part is built with no request.
        /// </summary>
        public OzTabControlEventArgs(int selectedIndex)
        {
            this.SelectedIndex = selectedIndex;
        }
    }
}
