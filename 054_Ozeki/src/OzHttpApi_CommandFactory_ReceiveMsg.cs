/*
 * Creates receivemessage command objects. Before the base class copies request parameters onto the
 * command, a legacy command parameter is copied into action when only command is present.
 */
using System.Collections.Generic;
namespace Ozeki
{
    class OzHttpApi_CommandFactory_ReceiveMsg : OzApi_CommandFactory
    {
        #region Constructor

        public OzHttpApi_CommandFactory_ReceiveMsg()
            : base(typeof(OzApi_Command_ReceiveMessage), OzApi_ExecuteSms.Instance)
        {
        }

        /// <summary>
        /// This override is for to keep commades compatible with old HTTP API (where 'command' was used instead of 'action') and unify the two forms as one
        /// </summary>
        protected override bool SetParametersFromHttpRequest(OzApi_Command command, OzApi_Context_HttpRequest httpRequest, out string missingParamName)
        {
            var p = httpRequest.Request.RequestParamList;
            // The list is changed in place and then assigned back before the base call reads it.
            upgradeActionToCommandForCompatibility(p);
            httpRequest.Request.RequestParamList = p;
            return base.SetParametersFromHttpRequest(command, httpRequest, out missingParamName);
        }

        private void upgradeActionToCommandForCompatibility(Dictionary<string, string> requestParamList)
        {
            // If both keys exist, action is kept as sent. For example, a request with only
            // command=receivemessage gains action=receivemessage.
            if (requestParamList.ContainsKey("command") && !requestParamList.ContainsKey("action"))
                requestParamList.Add("action", requestParamList["command"]);
        }

        #endregion
    }
}
