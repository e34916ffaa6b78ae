namespace Ozeki
{
    /// <summary>
    /// The user interface of a running task list (a business procedure's), kept by its execution
    /// controller.
    /// </summary>
    public class OzGPC_TaskExecutionController<T> : OzGPC_List where T : OzTask
    {
    }
}
