namespace Ozeki
{
    /// <summary>
    /// THis interface represents a collection of input items.
    /// </summary>
    public interface IOzInputCollection : IName
    {
        /// <summary>
        /// Set collection item value using an execution context.
        /// </summary>
        /// <param name="item">Collection item.</param>
        /// <param name="ex">Execution context.</param>
        void SetValue(object item, OzPropertyTreeItem ex);

        /// <summary>
        /// Try to parse collection item from dictionary of string-string pairs.
        /// </summary>
        /// <param name="request">The HTTP listener reuqest parameters.</param>
        /// <param name="sender">The item sender object.</param>
        /// <param name="from">The dictionary containing the string-string pairs.</param>
        /// <param name="obj">The object to be parsed.</param>
        /// <param name="reflection">A reflection object.</param>
        /// <param name="to">The output object.</param>
        bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues);

        /// <summary>
        /// Set collection item value from dictionary of string - string pairs.
        /// </summary>
        /// <param name="from">The dictionary containing the string-string pairs.</param>
        /// <param name="obj">The object.</param>
        /// <param name="reflection">A reflection object.</param>
        void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection);
    }
}
