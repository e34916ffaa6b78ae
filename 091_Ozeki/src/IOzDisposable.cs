namespace Ozeki
{
    /// <summary>
    /// my task is: tracing dispose calls!!!
    /// </summary>
    public interface IOzDisposable
    {
        bool IsDisposed { get; }
    }
}
