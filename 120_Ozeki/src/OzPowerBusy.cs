/*
 * Tracks whether a connection is busy by combining a nesting counter set through SetBusy and
 * ClearBusy, a public engine flag, the implementation's own busy check, and the connection
 * manager's busy state. The engine flag only affects the destination check, so a connection
 * flagged by the engine can still act as a source.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_Icon("TwoUsers_top_menu.svg")]
  [OzA_NiceTypeName("Busy", Plural = "Busy")]
  [DataContract(Name = "Busy", Namespace = "Ozeki")]
  public class OzPowerBusy : OzPowerOfC
  {
    public bool BusyFlag_In_EngineToC;
    /// <summary>
    /// Counts nested SetBusy calls. Each SetBusy must be matched by one ClearBusy, or the
    /// connection stays busy.
    /// </summary>
    private int busyLock;

    public bool IsBusyDestination()
    {
      return this.BusyFlag_In_EngineToC || this.busyLock > 0 || this.C.IsImplementationBusy() || OzConnectionManager.IsBusy(this.C);
    }

    public bool IsBusySource()
    {
      return this.busyLock > 0 || this.C.IsImplementationBusy() || OzConnectionManager.IsBusy(this.C);
    }

    public void SetBusy(string statusLabel)
    {
      ++this.busyLock;
      this.C.SetStatus(statusLabel);
    }

    public void ClearBusy(string statusLabel)
    {
      this.C.ClearStatus(statusLabel);
      --this.busyLock;
    }
  }
}
