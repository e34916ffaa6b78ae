namespace Ozeki;

using System;
using System.Collections.Generic;

/// <summary>
/// GUI variant of <see cref="OzHttpRequestFilterApi"/>.
/// Attaches itself to the GUI web server while at least one HTTP user is registered.
/// </summary>
public class OzHttpRequestFilterApi_Gui : OzHttpRequestFilterApi
{
    /// <summary>
    /// Guards only the creation of the singleton. User registration uses its own lock, so the two
    /// never contend.
    /// </summary>
    static readonly object _sync = new object();
    static OzHttpRequestFilterApi_Gui? _instance;

    /// <summary>
    /// Held across both the set change and the filter attach or detach, so the user count and the
    /// filter state change together.
    /// </summary>
    readonly object _usersSync = new object();
    /// <summary>
    /// A set, so registering the same user twice counts it once, and a single unregister removes
    /// it.
    /// </summary>
    readonly HashSet<OzC_HttpUser> _users = new HashSet<OzC_HttpUser>();

    /// <summary>
    /// Private, so Instance is the only way to get a filter. The user set is therefore shared by
    /// everyone who registers.
    /// </summary>
    OzHttpRequestFilterApi_Gui()
        : base(CreateDefaultAuthProvider(), CreateDefaultHttpApiConf())
    {
    }

    /// <inheritdoc />
    public override string Name => "HTTP API (GUI)";

    /// <inheritdoc />
    public override OzHttpServerMode ExpectedHttpServerMode => OzHttpServerMode.GuiWebServer;

    /// <inheritdoc />
    public override OzConf_WebServer WebServerConfig => OzWebserverGui.Instance.Conf_WebServer;

    /// <summary>
    /// Registers a user in the HTTP Request Filter API queue.
    /// This method adds the specified user to the internal user set and ensures
    /// that the filter instance is added to the web server filters.
    /// </summary>
    /// <param name="user">The HTTP user to be registered. Must not be null.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when the provided <paramref name="user"/> parameter is null.
    /// </exception>
    public void RegisterUser(OzC_HttpUser user)
    {
        ArgumentNullException.ThrowIfNull(user);

        lock (_usersSync)
        {
            _users.Add(user);
            // Runs on every registration, including repeated ones for a user already in the set,
            // not only the first.
            OzWebserverGui.Instance.AddFilter(this);
        }
    }

    /// <summary>
    /// Unregisters a user from the HTTP Request Filter API queue.
    /// Removes the specified user from the internal user set and removes
    /// the filter instance from the web server input filters when no users remain.
    /// </summary>
    /// <param name="user">The HTTP user to be unregistered. Must not be null.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when the provided <paramref name="user"/> parameter is null.
    /// </exception>
    public void UnregisterUser(OzC_HttpUser user)
    {
        ArgumentNullException.ThrowIfNull(user);

        lock (_usersSync)
        {
            // An unknown user returns early and leaves the filter attached.
            if (!_users.Remove(user))
            {
                return;
            }

            // The filter stays on the web server while any user remains.
            if (_users.Count > 0)
            {
                return;
            }

            OzWebserverGui.Instance.RemoveFilter(this);
        }
    }

    static OzConf_AuthProvider CreateDefaultAuthProvider()
    {
        OzConf_AuthProvider confAuthProvider = new OzConf_AuthProvider();
        confAuthProvider.SetAuthProviderToNetworkUser();
        return confAuthProvider;
    }

    static OzConf_HttpApi CreateDefaultHttpApiConf()
    {
        return new OzConf_HttpApi
        {
            IncludeDTDDeclaration = true
        };
    }

    /// <summary>
    /// Indicates whether the HTTP Request Filter API singleton instance has been initialized.
    /// Useful for lazy-initialization checks before resolving the instance.
    /// </summary>
    public static bool IsInitialized => _instance != null;

    /// <summary>
    /// Gets the singleton instance of the HTTP Request Filter API Gui backend.
    /// Thread-safe instantiation execution when first resolved.
    /// </summary>
    public static OzHttpRequestFilterApi_Gui Instance
    {
        get
        {
            // Fast path with no lock once the instance exists.
            if (_instance != null)
            {
                return _instance;
            }

            lock (_sync)
            {
                // Checked again inside the lock, so concurrent first callers create exactly one
                // instance.
                if (_instance == null)
                {
                    _instance = new OzHttpRequestFilterApi_Gui();
                }
            }

            return _instance;
        }
    }
}
