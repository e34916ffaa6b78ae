/*
 * Routes a component's refresh, execute, style and send requests to the web GUI's shared WebSocket
 * server. Most calls pass a copy of the component's owner sitemap nodes so the server can address
 * the pages that show it. Refresh() without arguments hands over the component itself, and the
 * session-less Execute passes a null session.
 */
using System.Collections.Generic;

namespace Ozeki;

public class OzWebSocketLink : OzWebSocketLinkAbstract
{
    protected OzGPC _gpc;

    public OzWebSocketLink(OzGPC gpc)
        : base(gpc)
    {
        this._gpc = gpc;
    }

    public override void Refresh(OzHttpSession session, AjaxMessage message)
    {
        OzWebserverGui.Instance.WebSocketServer.Send(session, message, this._gpc.GetOwnerSitemapNodesCopy());
    }

    public override void Refresh(List<OzHttpSession> sessions, AjaxMessage message)
    {
        OzWebserverGui.Instance.WebSocketServer.Send(sessions, message, this._gpc.GetOwnerSitemapNodesCopy());
    }

    public override void Refresh()
    {
        OzWebserverGui.Instance.WebSocketServer.SendMessage(this._gpc);
    }

    public override bool Execute(string execute)
    {
        return this.Execute(execute, null);
    }

    public override bool Execute(string execute, OzHttpSession session)
    {
        List<string> siteMaps = this._gpc.GetOwnerSitemapNodesCopy();
        return OzWebserverGui.Instance.WebSocketServer.SendExecute(session, execute, siteMaps);
    }

    /// <summary>
    /// The component serialises its style first, and the resulting JSON is then pushed for that
    /// component.
    /// </summary>
    public override void RefreshStyle()
    {
        string json = this._gpc.RefreshStyle();
        OzWebserverGui.Instance.WebSocketServer.SendStyle(this._gpc, json);
    }

    public override void Send(List<OzHttpSession> sessions, AjaxMessage message)
    {
        OzWebserverGui.Instance.WebSocketServer.Send(sessions, message, this._gpc.GetOwnerSitemapNodesCopy());
    }
}
