/*
 * Manages Linux services as init scripts under /etc/init.d by running shell commands through bash.
 * Install fills an embedded script template with the service's name and binary path, writes it,
 * marks it and the binary executable, registers it with update-rc.d and reloads systemd; uninstall
 * reverses these steps and deletes the script. Lookup reads a script back and pulls NAME, NAME_CC
 * and BINARY_PATH out of it by regex. Status comes from the [ + ] or [ - ] marker that service
 * --status-all prints for the service. One lazily created instance is shared through Instance.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Ozeki {

  public class OzLinuxServiceManager : OzItemManager<DormeTor>, IOzServiceProvider
  {
    /// <summary>
    /// Created on the first read of Instance; _sync guards that creation.
    /// </summary>
    static OzLinuxServiceManager _instance = null;
    static readonly object _sync = new object();

    public void DeamonReload()
    {
      this.RunBashCommand("systemctl daemon-reload");
    }

    /// <summary>
    /// Double quotes in cmd are escaped so the whole command stays one argument to bash -c; the
    /// result is whatever string OzExecuteAndLog returns.
    /// </summary>
    public string RunBashCommand(string cmd)
    {
      string cmdEscaped = cmd.Replace("\"", "\\\"");
      return OzProcess.OzExecuteAndLog("/bin/bash", "-c \"" + cmdEscaped + "\"", int.MaxValue, true);
    }

    /// <summary>
    /// Wraps a value in single quotes so bash takes it literally; each inner quote becomes close,
    /// escaped quote, reopen, so it's turns into 'it'\''s'. Null becomes ''.
    /// </summary>
    static string QuoteBashArg(string value)
    {
      if ( value == null )
        value = string.Empty;

      return "'" + value.Replace("'", "'\\''") + "'";
    }

    /// <summary>
    /// Start, stop and restart use the lower-cased service.Name and return true whatever the
    /// command did.
    /// </summary>
    public bool TryStart(DormeTor service)
    {
      string serviceLower = service.Name.ToLowerInvariant();
      RunBashCommand("service " + QuoteBashArg(serviceLower) + " start");

      return true;
    }

    public bool TryStop(DormeTor service)
    {
      string serviceLower = service.Name.ToLowerInvariant();
      RunBashCommand("service " + QuoteBashArg(serviceLower) + " stop");

      return true;
    }

    public bool TryRestart(DormeTor service)
    {
      string serviceLower = service.Name.ToLowerInvariant();
      RunBashCommand("service " + QuoteBashArg(serviceLower) + " restart");

      return true;
    }

    /// <summary>
    /// An existing script is removed first, so install always writes a fresh one.
    /// </summary>
    public bool TryInstallOrUpdateService(DormeTor service)
    {
      if ( IsInstalled(service) )
        TryUninstall(service);

      return TryInstall(service);
    }

    /// <summary>
    /// Install is followed by a stop, so a new service is left stopped; any exception from either
    /// step gives false.
    /// </summary>
    public bool TryInstall(DormeTor service)
    {
      try
      {
        this.Install(service);
        TryStop(service);
        return true;
      }
      catch( Exception )
      {
        return false;
      }
    }

    /// <summary>
    /// The script file name is the lower-cased ServiceName, so MyApp gives /etc/init.d/myapp;
    /// update-rc.d defaults adds its runlevel links, and daemon-reload lets systemd pick up the new
    /// script.
    /// </summary>
    public void Install(DormeTor service)
    {
      string serviceLower = service.ServiceName.ToLowerInvariant();
      string scriptContent = OzLinuxServiceManager.CreateServiceScript(service);
      string servicePath = Path.Combine("/etc", "init.d", serviceLower);

      OzLinuxServiceManager.WriteTextOnLinux(servicePath, scriptContent);
      RunBashCommand("chmod +x " + QuoteBashArg(service.BinaryPath));
      RunBashCommand("chmod +x " + QuoteBashArg(servicePath));
      RunBashCommand("update-rc.d " + QuoteBashArg(serviceLower) + " defaults");

      this.DeamonReload();
    }

    /// <summary>
    /// Returns null when the embedded service_template resource is absent; otherwise the template
    /// is decoded as UTF-8 and every [service-name-camelcase], [service-name-lower] and
    /// [service-path] placeholder is replaced.
    /// </summary>
    public static string CreateServiceScript(DormeTor service)
    {
      if ( !OzEmbeddedResourceManager.Instance.TryGetResource("service_template", out OzEmbeddedResource serviceTemplate) )
        return null;

      string scriptContent = Encoding.UTF8.GetString(serviceTemplate.Decompress());
      scriptContent = Regex.Replace(scriptContent, @"\[service-name-camelcase\]", service.ServiceName);
      scriptContent = Regex.Replace(scriptContent, @"\[service-name-lower\]", service.ServiceName.ToLowerInvariant());
      scriptContent = Regex.Replace(scriptContent, @"\[service-path\]", service.BinaryPath);

      return scriptContent;
    }

    public static void WriteTextOnLinux(string path, string content)
    {
      using ( StreamWriter sw = new StreamWriter(path) )
      {
        sw.NewLine = "/n";
        sw.AutoFlush = false;
        sw.Write(content);
        sw.Flush();
      }
    }

    /// <summary>
    /// service is set to a new DormeTor even when false is returned; the NAME_CC value from the
    /// script becomes both DisplayName and ServiceName.
    /// </summary>
    public bool TryGetService(string serviceName, out DormeTor service)
    {
      service = new DormeTor();
      string serviceLower = serviceName.ToLowerInvariant();
      string serviceScriptPath = Path.Combine("/etc", "init.d", serviceLower);

      if ( !File.Exists(serviceScriptPath) )
        return false;

      string serviceNameLower;
      string serviceNameCC;
      string binaryPath;
      if ( !this.tryGetServiceInfo(serviceScriptPath, out serviceNameLower, out serviceNameCC, out binaryPath) )
        return false;

      service.DisplayName = serviceNameCC;
      service.ServiceName = serviceNameCC;
      service.BinaryPath = binaryPath;

      return true;
    }

    private bool tryGetServiceInfo(string serviceScriptPath, out string serviceNameLower, out string serviceName, out string binaryPath)
    {
      serviceNameLower = string.Empty;
      serviceName = string.Empty;
      binaryPath = string.Empty;

      if ( !File.Exists(serviceScriptPath) )
        return false;

      string content = File.ReadAllText(serviceScriptPath, Encoding.UTF8);

      // Each pattern takes its first match in the file, and the capture stops at the first
      // character outside its class, so NAME=my-app yields my; since * allows zero characters, an
      // empty NAME= still counts as found.
      Regex regex = new Regex(@"NAME=(([a-zA-Z0-9]*))");
      Match match = regex.Match(content);
      if ( !match.Success )
        return false;

      serviceNameLower = match.Groups[1].Value;

      regex = new Regex(@"NAME_CC=(([a-zA-Z0-9]*))");
      match = regex.Match(content);
      if ( !match.Success )
        return false;

      serviceName = match.Groups[1].Value;

      // Letters, digits, dots, dashes, underscores, spaces and the separator are captured; a path
      // is cut short at the first other character.
      regex = new Regex(@"BINARY_PATH=(([a-zA-Z0-9\.\-_ " + Path.DirectorySeparatorChar + @"]*))");
      match = regex.Match(content);
      if ( !match.Success )
        return false;

      binaryPath = match.Groups[1].Value;

      return true;
    }

    /// <summary>
    /// On false the caller's object is left untouched; on success it receives the stored script
    /// values plus the current status.
    /// </summary>
    public bool TryQueryConfig(string serviceName, DormeTor service)
    {
      DormeTor lastService;
      if ( !this.TryGetService(serviceName, out lastService) )
        return false;

      OzServiceControllerStatus status = this.GetServiceStatus(lastService);

      service.ServiceName = lastService.ServiceName;
      service.DisplayName = lastService.DisplayName;
      service.BinaryPath = lastService.BinaryPath;
      service.Status = status;

      return true;
    }

    public OzServiceControllerStatus GetServiceStatus(DormeTor service)
    {
      string serviceLower = service.ServiceName.ToLowerInvariant();
      // The grep keeps the status-all line for this service; [ + ] means Running, while [ - ], any
      // other output or no line at all gives Stopped.
      string res = RunBashCommand("service --status-all | grep -E '.{8,8}'" + QuoteBashArg(serviceLower) + "'$'");

      if ( res.Contains("[ + ]") )
        return OzServiceControllerStatus.Running;
      else if ( res.Contains("[ - ]") )
        return OzServiceControllerStatus.Stopped;

      return OzServiceControllerStatus.Stopped;
    }

    /// <summary>
    /// Installed means only that the init.d script file exists.
    /// </summary>
    public bool IsInstalled(DormeTor service)
    {
      string serviceLower = service.ServiceName.ToLowerInvariant();
      return File.Exists(Path.Combine("/etc", "init.d", serviceLower));
    }

    bool IOzServiceProvider.TryUninstall(DormeTor service)
    {
      return TryUninstall(service);
    }

    /// <summary>
    /// Stops the service and removes its rc links between two daemon-reloads, then deletes the
    /// script if it exists; returns true whenever nothing throws.
    /// </summary>
    public bool TryUninstall(DormeTor service)
    {
      string serviceLower = service.Name.ToLowerInvariant();
      this.DeamonReload();
      RunBashCommand("service " + QuoteBashArg(serviceLower) + " stop");
      RunBashCommand("update-rc.d -f " + QuoteBashArg(serviceLower) + " remove");
      this.DeamonReload();

      string servicePath = Path.Combine("/etc", "init.d", serviceLower);
      if ( File.Exists(servicePath) )
        File.Delete(servicePath);

      return true;
    }
    /// <summary>
    /// Double-checked locking: the outer test skips the lock once the instance exists, and the
    /// inner test keeps two threads that both saw null from each creating one.
    /// </summary>
    public static OzLinuxServiceManager Instance
    {
      get
      {
        if ( _instance == null )
        {
          lock ( _sync )
          {
            if ( _instance == null )
            {
              _instance = new OzLinuxServiceManager();
            }
          }
        }
        return _instance;
      }
    }

  }
}
