namespace Ozeki
{
    /// <summary>
    ///     Selector and Visitor for OzC objects
    /// </summary>
    public class OzConnectionSelection : OzItemManagerSelectionForApps<OzC>
    {
        /// <summary>
        ///     Create a OzConnectionSelection object.
        /// </summary>
        /// <param name="appName">The name of the app which connections we would like to select.</param>
        public OzConnectionSelection(string appName) : base(appName, OzConnectionManager.Instance) { }
    }
}
