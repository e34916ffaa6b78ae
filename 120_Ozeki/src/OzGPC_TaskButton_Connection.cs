namespace Ozeki
{
    /// <summary>
    /// The taskbar button of a running connection.
    /// </summary>
    public class OzGPC_TaskButton_Connection : OzGPC_TaskButton
    {
        public OzGPC_TaskButton_Connection(OzApplicationInstance task) : base(task)
        {
            AddClass("TaskButtonConnection");
        }
    }
}
