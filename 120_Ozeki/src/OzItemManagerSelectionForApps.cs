using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The items an application has chosen from a source manager, named after the application.
    /// </summary>
    [DataContract(Name = "OzItemManagerSelectionForAppsOf{0}", Namespace = "Ozeki")]
    public class OzItemManagerSelectionForApps<T> : OzItemManagerSelection<T> where T : OzManagedItem, new()
    {
        public string AppName { get; private set; }

        public OzItemManagerSelectionForApps(string appName, OzItemManager<T> selectionSource)
            : base(selectionSource)
        {
            AppName = appName;
            QualifiedName = appName + "/" + typeof(T).Name;
        }
    }
}
