namespace Ozeki
{
    /// <summary>
    /// The application kernel as the boot loader sees it (the server's ZaltaVel): started and
    /// stopped by BootLoader.StartExecution and BootLoader.Stop.
    /// </summary>
    public interface IOzKernel
    {
        void DoStart();

        void DoStop();
    }
}
