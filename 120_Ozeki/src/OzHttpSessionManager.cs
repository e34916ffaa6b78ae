using System;
using System.Linq;
using System.Net;

namespace Ozeki
{
    /// <summary>
    /// The sessions of the web GUI, keyed by the ID in the browser's session cookie.
    /// </summary>
    public class OzHttpSessionManager : OzItemManager<OzHttpSession>
    {
        private static OzHttpSessionManager _instance;
        private static readonly object _sync = new object();

        public static OzHttpSessionManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzHttpSessionManager();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// A session was reset or removed.
        /// </summary>
        public event EventHandler<OzEventArgs<OzHttpSession>> OnSessionDestroyed;

        /// <summary>
        /// A session got its logged-in user.
        /// </summary>
        public event EventHandler<OzEventArgs<OzHttpSession, OzC>> OnSessionUserIdentified;

        private OzHttpSessionManager()
        {
        }

        private static string sessionIdFromCookie(IOzHttpListenerContext context)
        {
            Cookie cookie = context?.Request?.Cookies?[OzHttpSession.CookieName];
            return string.IsNullOrEmpty(cookie?.Value) ? null : cookie.Value;
        }

        /// <summary>
        /// The session the request's cookie names, if the server knows it. The details tell
        /// what was found, for logs.
        /// </summary>
        public bool FindSession(IOzHttpListenerContext context, out string sessionDetails, out OzHttpSession session)
        {
            session = null;
            string id = sessionIdFromCookie(context);
            if (id == null)
            {
                sessionDetails = "No session cookie";
                return false;
            }
            session = FindItem(id);
            sessionDetails = session == null ? "Unknown session " + id : "Session " + id;
            return session != null;
        }

        public OzHttpSession Find(string sessionID)
        {
            return string.IsNullOrEmpty(sessionID) ? null : FindItem(sessionID);
        }

        /// <summary>
        /// The session of the request; a browser without a known session cookie gets a new
        /// session and the cookie for it.
        /// </summary>
        public OzHttpSession FindOrCreateSession(IOzHttpListenerContext context)
        {
            OzHttpSession session;
            lock (_sync)
            {
                if (!FindSession(context, out _, out session))
                {
                    session = new OzHttpSession();
                    Add(session);
                    RefreshSessionCookie(context, session.ID);
                }
            }
            var request = context?.Request;
            if (request != null)
            {
                session.RemoteNetworkId = request.RemoteEndPoint?.ToString();
                session.LastUserAgent = request.UserAgent;
            }
            return session;
        }

        /// <summary>
        /// Sends the browser the cookie that names its session.
        /// </summary>
        public void RefreshSessionCookie(IOzHttpListenerContext context, string sessionID)
        {
            if (context?.Response == null || context.Response.IsClosed)
                return;
            context.Response.AppendHeader("Set-Cookie", OzHttpSession.CookieName + "=" + sessionID + "; Path=/; HttpOnly; SameSite=Lax");
        }

        /// <summary>
        /// Logs the session out, forgets it and lets the browser start afresh.
        /// </summary>
        public void ResetSession(OzHttpSession session)
        {
            if (session == null)
                return;
            disconnectUser(session);
            Remove(session, false);
            session.Reset();
            session.DeletePersistentSession();
            session.CreateNewID();
            Add(session);
            OnSessionDestroyed?.Invoke(this, new OzEventArgs<OzHttpSession>(session));
        }

        /// <summary>
        /// Logs the user out from every browser.
        /// </summary>
        public void LogOutUser(OzC user)
        {
            if (user == null)
                return;
            foreach (OzHttpSession session in Select().Where(x => x.UserID == user.ID).Query())
            {
                disconnectUser(session);
                session.LogoutAndGoToLogin();
            }
        }

        /// <summary>
        /// The user of the session; it is told about the new session once.
        /// </summary>
        public OzC findUserC(OzHttpSession session, out bool created)
        {
            created = false;
            if (session == null || string.IsNullOrEmpty(session.UserID))
                return null;
            OzC c = OzConnectionManager.Instance[session.UserID];
            if (c == null)
                return null;
            var gui = c.PowerHost.GetPower<OzPowerGUIAccess>();
            if (gui != null && !gui.GetSessionListCopy().Contains(session.ID))
            {
                gui.ConnectSession(session.ID);
                created = true;
            }
            if (created)
                OnSessionUserIdentified?.Invoke(this, new OzEventArgs<OzHttpSession, OzC>(session, c));
            return c;
        }

        private void disconnectUser(OzHttpSession session)
        {
            if (string.IsNullOrEmpty(session.UserID))
                return;
            OzC c = OzConnectionManager.Instance[session.UserID];
            c?.PowerHost.GetPower<OzPowerGUIAccess>()?.DisconnectSession(session.ID);
        }
    }
}
