using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Arguments of a browser event sent to a component: the request it came with, its
    /// parameters, the response to write scripts into and the session of the browser.
    /// </summary>
    public class OzAjaxUpdateArgs : EventArgs
    {
        public OzHttpRequestParams Request { get; protected set; }
        public Dictionary<string, string> RequestParameters { get; protected set; }
        public OzHttpResp Response { get; protected set; }
        public OzHttpSession Session { get; protected set; }

        /// <summary>
        /// The listener context of the request, when there is one.
        /// </summary>
        public IOzHttpListenerContext Context => Request?.Context;

        public OzAjaxUpdateArgs()
        {
            RequestParameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Copies the request, parameters, response and session of another argument.
        /// </summary>
        public OzAjaxUpdateArgs(OzAjaxUpdateArgs args)
        {
            Request = args.Request;
            RequestParameters = args.RequestParameters ?? new Dictionary<string, string>();
            Response = args.Response;
            Session = args.Session;
        }

        public OzAjaxUpdateArgs(OzHttpRequestParams request)
        {
            Request = request;
            RequestParameters = request?.RequestParamList ?? new Dictionary<string, string>();
            Response = request?.Response;
            Session = request?.Session;
        }

        public OzAjaxUpdateArgs(OzHttpSession session, Dictionary<string, string> requestParameters, OzHttpResp response)
        {
            Session = session;
            RequestParameters = requestParameters ?? new Dictionary<string, string>();
            Response = response;
        }
    }
}
