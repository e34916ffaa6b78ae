namespace Ozeki
{
    /// <summary>
    /// Represents a service provider that is able to install, control, start and stop services.
    /// </summary>
    public interface IOzServiceProvider
    {
        bool IsInstalled(DormeTor service);
        bool TryGetService(string serviceName, out DormeTor service);
        /// <summary>
        /// Each Try method reports failure through its return value, so callers must check the
        /// result.
        /// </summary>
        bool TryInstall(DormeTor service);
        bool TryInstallOrUpdateService(DormeTor service);
        bool TryStart(DormeTor service);
        bool TryStop(DormeTor service);
        bool TryUninstall(DormeTor service);

        OzServiceControllerStatus GetServiceStatus(DormeTor service);
        /// <summary>
        /// Fills StartMode and BinaryPath on the given service object through its setters, and
        /// returns whether the query succeeded.
        /// </summary>
        bool TryQueryConfig(string serviceName, DormeTor service);
    }
}
