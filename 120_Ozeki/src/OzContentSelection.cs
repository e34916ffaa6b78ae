/*
 * Offers per-application selections of content items backed by the shared content manager.
 */
using System.Xml.Serialization;

namespace Ozeki
{
    public class OzContentSelection : OzItemManagerSelectionForApps<OzContent>
    {
        public OzContentSelection(string appName)
            : base(appName, OzContentManager.Instance)
        { }
    }
}
