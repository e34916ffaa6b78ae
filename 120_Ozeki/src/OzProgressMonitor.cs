namespace Ozeki
{
    /// <summary>
    /// Base of the progress monitors: every callback does nothing until a subclass overrides it.
    /// </summary>
    public abstract class OzProgressMonitor : IOzProgressMonitor
    {
        public virtual void Started(object stateObject)
        {
        }

        public virtual void ProgressUpdated_Download(int percent, long completedData, long totalData, object stateObject)
        {
        }

        public virtual void Completed(object stateObject)
        {
        }

        public virtual void Failed(object stateObject)
        {
        }
    }
}
