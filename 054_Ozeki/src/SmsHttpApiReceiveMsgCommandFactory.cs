/*
 * Binds HTTP request parameters to a receive-message command: when the request has a "command"
 * parameter but no "action" one, it adds "action" with the same value. It then hands the list to
 * the base factory's parameter binding.
 */
using System.Collections.Generic;
using Ozeki.Ext.Api.Http;

namespace Ozeki
{
    class SmsHttpApiReceiveMsgCommandFactory : OzApi_CommandFactory
    {
        public SmsHttpApiReceiveMsgCommandFactory()
            : base(typeof(OzApi_Command_ReceiveMessage), OzApi_ExecuteSms.Instance)
        {

        }

        protected override bool SetParametersFromHttpRequest(OzApi_Command command, OzApi_Context_HttpRequest r, out string missingParamName)
        {
            var requestParamList = r.Request.RequestParamList;
            upgradeActionToCommandForCompatibility(requestParamList);
            // Assigns the modified list back to the request so base binding reads it with any
            // added "action" key.
            r.Request.RequestParamList = requestParamList;

            return base.SetParametersFromHttpRequest(command, r, out missingParamName);
        }

        private void upgradeActionToCommandForCompatibility(Dictionary<string, string> requestParamList)
        {
            // An existing "action" value always wins, so "command" never overwrites it.
            if (requestParamList.ContainsKey("command") && !requestParamList.ContainsKey("action"))
            {
                requestParamList.Add("action", requestParamList["command"]);
            }
        }
    }
}
