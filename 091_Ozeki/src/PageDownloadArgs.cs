/*
 * Event arguments for a page download, holding the session, the request parameters and the page
 * response. Only Response can be replaced after construction, so a handler may swap in another
 * page.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class PageDownloadArgs : EventArgs
    {
        public OzHttpRespPage Response
        {
            get;
            set;
        }

        public OzHttpSession Session
        {
            get;
            private set;
        }

        public Dictionary<string, string> RequestParameters
        {
            get;
            private set;
        }

        public PageDownloadArgs(OzHttpSession session, Dictionary<string, string> parameters, OzHttpRespPage response)
        {
            this.Session = session;
            // The caller's dictionary is stored by reference, so later changes to it are visible
            // through RequestParameters.
            this.RequestParameters = parameters;
            this.Response = response;
        }
    }
}
