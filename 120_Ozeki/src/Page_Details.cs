/*
 * A details page for item type T, passing typeof(T) and the manager to the base page.
 */
using Ozeki;
using System.Linq.Expressions;
namespace Ozeki
{
    public class Page_Details<T> : Page_DetailsNG where T : OzManagedItem, new()
    {
        public Page_Details() : this(null) { }
        public Page_Details(OzItemManager itmManager)
            : base(typeof(T), itmManager)
        {
            
        }

        protected new OzItemManager<T> itemManager
        {
            // A typed view of the base manager; it is null when that manager is not an
            // OzItemManager<T>.
            get => base.itemManager as OzItemManager<T>;
            set => base.itemManager = value;
        }
    }
}
