namespace Ozeki
{
    /// <summary>
    /// How the program runs; the product settings and the kernels set it at start-up, and the
    /// restart and reset pages read it. (The starter has its own, shorter list.)
    /// </summary>
    public enum OzRunMode : byte
    {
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
