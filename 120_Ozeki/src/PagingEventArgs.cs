/*
 * Ajax update arguments that also carry the paging window; the session, parameters and response
 * are passed on to the base arguments.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class PagingEventArgs : OzAjaxUpdateArgs
	{
		public PagingData Info { get; private set; }

        public PagingEventArgs(OzHttpSession session, System.Collections.Generic.Dictionary<string, string> parameters, OzHttpResp response, PagingData info) : base(session, parameters, response)
        {
            Info = info;
        }
    }
}
