/*
 * Base list for a performance entry. Subclasses build HorizontalList as the visible row and set
 * Content to a related control. Dispose checks before and inside the SYNC lock, then disposes and
 * nulls Content and the row before calling the base.
 */
namespace Ozeki
{
    public class OzGPC_PerformanceEntry : OzGPC_List
    {
        public OzGPC Content;

        protected OzGPC_List HorizontalList;

        public bool UpdateEnable { get; set; }      
        
        public virtual void Update(bool refresh)
        {
            return;
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed == true)
                { return; }

                if (Content != null)
                {
                    Content.Dispose();
                    Content = null;
                }

                if (HorizontalList != null)
                {
                    HorizontalList.Dispose();
                    HorizontalList = null;
                }

                base.Dispose();
            }
        }
    }
}
