/*
 * Keeps a connection's ConnectOnStartup setting equal to its last live state, so after a restart
 * it reconnects only if it was connected. Handlers are attached when the owner is set and detached
 * when the owner is uninstalled. Each change is persisted through the item manager's MasterUpdate.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("ConnectionState")]
  [OzA_Icon("OzIcon_contact_us/028-phone-2.svg")]
  [OzA_Description("Preserve connection state after startup.")]
  [DataContract(Name = "OzPowerConnectionState", Namespace = "Ozeki")]
  public class OzPowerConnectionState : OzPowerOfC
  {
    /// <summary>
    /// Null when the owner does not implement IOzConnectionManagement; subscribe and unsubscribe
    /// then do nothing.
    /// </summary>
    protected IOzConnectionManagement? ManagedConnection => this.Owner as IOzConnectionManagement;

    protected override void OwnerSet() => this.subscribe();

    public override void OwnerUninstalled() => this.unsubscribe();

    private void subscribe()
    {
      if (this.ManagedConnection == null)
        return;this.ManagedConnection.OnConnected += new EventHandler<OzConnEventArgs>(this.C_OnConnected);
      this.ManagedConnection.OnDisconnected += new EventHandler<OzConnEventArgs>(this.C_OnDisconnected);
    }

    private void unsubscribe()
    {
      if (this.ManagedConnection == null)
        return;this.ManagedConnection.OnConnected -= new EventHandler<OzConnEventArgs>(this.C_OnConnected);
      this.ManagedConnection.OnDisconnected -= new EventHandler<OzConnEventArgs>(this.C_OnDisconnected);
    }

    private void C_OnDisconnected(object? sender, OzConnEventArgs? e)
    {
      // Disconnects while the startup state is not Started leave the setting untouched, so drops
      // during startup do not clear it. The update is skipped when the flag is already false.
      if (OzFeatureMyComputer.StartupState != OzStartupState.Started || !this.C.Config.ConnectOnStartup)
        return;
      this.C.Config.ConnectOnStartup = false;
      ((object) this.Owner!.M.GetItemManager() as OzItemManager)!.MasterUpdate(this.Owner, false);
    }

    private void C_OnConnected(object? sender, OzConnEventArgs? e)
    {
      // Writes and persists only on a change from false to true, avoiding a MasterUpdate on every
      // reconnect.
      if (this.C.Config.ConnectOnStartup)
        return;
      this.C.Config.ConnectOnStartup = true;
      ((object) this.Owner!.M.GetItemManager() as OzItemManager)!.MasterUpdate(this.Owner, false);
    }
  }
}
