/*
 * Declares only the refresh, execute and send operations that a concrete link implements; no
 * behaviour is shared here.
 */
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Pushes the changes of one component to the browsers showing it.
    /// </summary>
    public abstract class OzWebSocketLinkAbstract
    {
        /// <summary>
        /// The base constructor stores nothing from gpc.
        /// </summary>
        protected OzWebSocketLinkAbstract(OzGPC gpc)
        {
        }

        public abstract void Refresh(OzHttpSession session, AjaxMessage message);

        public abstract void Refresh(List<OzHttpSession> sessions, AjaxMessage message);

        public abstract void Refresh();

        public abstract bool Execute(string execute);

        public abstract bool Execute(string execute, OzHttpSession session);

        public abstract void RefreshStyle();

        public abstract void Send(List<OzHttpSession> sessions, AjaxMessage message);
    }
}
