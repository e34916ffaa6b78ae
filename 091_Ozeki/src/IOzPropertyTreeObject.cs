
namespace Ozeki
{
    /// <summary>
    /// An objet with the ability to set its status based[by] a data structure in a tree.
    /// </summary>
    public interface IOzPropertyTreeObject
    {
        /// <summary>
        /// Set the value of a chagacterstic (as property) of the previous object.
        /// </summary>
        /// <param name="pti">The property tree item.</param>
        /// <param name="currentValue">The current value.</param>
        /// <param name="setValue">The value to set.</param>
        /// <param name="propandvalues">The property and value pairs from where the new value is to be parsed.</param>
        /// <param name="modified">Has the value been modified.</param>
        /// <param name="errorMessage">A possible error message.</param>
        /// <returns>Returns true if successful. If fails, return false.</returns>
        bool SetObjectValue(
            OzPropertyTreeItem pti,
            object? currentValue,
            object setValue,
            Dictionary<string, string> propandvalues,
            out bool modified,
            out string errorMessage
        );
    }
}
