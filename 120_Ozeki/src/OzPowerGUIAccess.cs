/*
 * Tracks a connection's logins to the web GUI with a list of session IDs and an active-session
 * counter. Logged-in and logged-out events are raised outside the list lock. On Start the
 * connection joins the "System users" group, except for IDs starting with "Guest@". Before
 * uninstall, every HTTP session belonging to the user is logged out. IsLoggedInOnGui reads the
 * counter, while LoggedInOnGUI reads the session list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Gui access", ShortName = "Gui access")]
  [OzA_Icon("OzIcon_tech_support/022-laptop.svg")]
  [OzA_Description("Let users login interactively on the graphical user interface")]
  [DataContract(Name = "OzPowerGUIAccess", Namespace = "Ozeki")]
  public class OzPowerGUIAccess : OzPowerOfC
  {
    /// <summary>
    /// The session list is locked on itself; the active session counter is updated inside that
    /// lock.
    /// </summary>
    private List<string> sessionList;
    /// <summary>
    /// Clamped at zero by ActiveSessionsCount's setter, and each change raises a "Sessions"
    /// property change on the connection.
    /// </summary>
    private int _activeSessions;

    public OzPowerGUIAccess() => this.sessionList = new List<string>();

    protected override void OwnerSet()
    {
    }

    protected override void Start() => this.addCToSystemUserGroup();

    public override void GetReadyForUninstall() => this.LogOut();

    public bool IsLoggedInOnGui() => this.ActiveSessionsCount > 0;

    public override Type[] GetDependencies() => new Type[1]
    {
      typeof (OzPowerGroupMember)
    };

    public event EventHandler<OzEventArgs<string>>? OnLoggedIn;

    /// <summary>
    /// Handler exceptions are passed to this callback and logged instead of reaching the caller
    /// that connected the session.
    /// </summary>
    protected void CallOnLoggedIn(string? sessionID) => this.OnLoggedIn.Raise<OzEventArgs<string>>(this, new OzEventArgs<string>(sessionID), exception =>
    {
      OzLogger.Log(this.C.M.LogSource, LogLevel.Error, "Error while processing logged in event for user. " + exception.Message);
    });

    public event EventHandler<EventArgs>? OnLoggedOut;

    protected void CallOnLoggedOut() => this.OnLoggedOut.Raise<EventArgs>(this, EventArgs.Empty, exception =>
    {
      OzLogger.Log(this.C.M.LogSource, LogLevel.Error, "Error while processing logged out event for user. " + exception.Message);
    });

    private void addCToSystemUserGroup()
    {
      if (this.C.ID.StartsWith("Guest@"))
        return;
      OzUserGroup ozUserGroup = OzUserGroupManager.Instance["System users"];
      // The user is skipped when the group does not exist or already lists it, so repeated starts
      // add no duplicates.
      if (ozUserGroup == null || ozUserGroup.Members().ToList<OzC>().Contains(this.C))
        return;
      ozUserGroup.Add(this.C);
    }

    public void LogOut()
    {
      // Logs out every session whose UserID equals this connection's ID and sends it to the login
      // page.
      foreach (OzHttpSession ozHttpSession in OzHttpSessionManager.Instance.Select().Where(x => x.UserID == this.C.ID).Query())
        ozHttpSession.LogoutAndGoToLogin();
    }

    /// <summary>
    /// Copies under the lock so callers can read the list without holding it while sessions change.
    /// </summary>
    public List<string> GetSessionListCopy()
    {
      List<string> stringList1;
      lock (this.sessionList)
      {
        List<string> stringList2 = new List<string>();
        stringList2.AddRange(this.sessionList);
        stringList1 = stringList2;
      }
      return stringList1;
    }

    public virtual int ActiveSessionsCount
    {
      get => this._activeSessions;
      set
      {
        if (value < 0)
          value = 0;
        this._activeSessions = value;
        this.C.CallOnPropertyChanged("Sessions");
      }
    }

    /// <summary>
    /// A session ID already in the list is ignored, with no count change and no event. The event is
    /// raised after the lock is released.
    /// </summary>
    public void ConnectSession(string sessionID)
    {
      lock (this.sessionList)
      {
        if (this.sessionList.Contains(sessionID))
          return;
        this.sessionList.Add(sessionID);
        this.ActiveSessionsCount = this.ActiveSessionsCount + 1;
      }
      this.CallOnLoggedIn(sessionID);
    }

    /// <summary>
    /// The counter is lowered whether or not the ID was listed, and the setter clamps it at zero.
    /// For example, with two sessions the first disconnect leaves 1 and raises nothing, and the
    /// second reaches 0 and raises OnLoggedOut.
    /// </summary>
    public void DisconnectSession(string sessionID)
    {
      int count;
      lock (this.sessionList)
      {
        if (this.sessionList.Contains(sessionID))
          this.sessionList.Remove(sessionID);
        this.ActiveSessionsCount = this.ActiveSessionsCount - 1;
        count = this.ActiveSessionsCount;
      }
      if (count >= 1)
        return;
      this.CallOnLoggedOut();
    }

    public void LogoutFromAllSessions() => OzHttpSessionManager.Instance.LogOutUser(this.C);

    /// <summary>
    /// Reports the oldest remaining session from a snapshot of the list, and null with false when
    /// the list is empty.
    /// </summary>
    public bool LoggedInOnGUI(out string? firstsession)
    {
      List<string> sessionListCopy = this.GetSessionListCopy();
      if (sessionListCopy.Count > 0)
      {
        firstsession = sessionListCopy[0];
        return true;
      }
      firstsession = null;
      return false;
    }

    /// <summary>
    /// Adds no tab pages for this power.
    /// </summary>
    public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r) => new List<OzProvidedTabPage>();
  }
}
