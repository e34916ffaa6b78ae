/*
 * Base list for performance panels, vertical and responsive. Its two Update overloads do nothing
 * unless a subclass overrides them.
 */
namespace Ozeki
{
    public class OzGPC_Performance : OzGPC_List
    {
        public OzGPC_Performance()
        {
            Orientation = OzListItemType.Vertical;
            IsResponsive = true;

            return;
        }

        public virtual void Update(bool update, bool refresh)
        {
            return;
        }

        public virtual void Update(OzChartDataSet value, bool update, bool refresh)
        {
            return;
        }
    }

  
}
