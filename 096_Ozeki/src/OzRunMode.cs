namespace Ozeki
{
    /// <summary>
    /// Stored as a byte; Console is the default value of a new field.
    /// </summary>
    public enum OzRunMode : byte
    {
        Console,
        ServiceWindows,
        ServiceLinux,

        // How the server it boots runs: the product settings and the kernels set it at start-up
        // (ProgramInit.Mode), and the restart and reset pages read it.
        Service,
        Server,
        Production,
        ConsoleApp,
        UserInterface,
        WinForms,
        ForegroundPlugin,
        SystemTrayPluginSingle
    }
}
