/*
 * Binds HTTP request parameters to a send-message command. Before binding, it copies keys starting
 * with "recepient" to the "recipient" spelling and copies "command" into "action" when "action" is
 * absent. Without "messagecount", each described parameter is read under its plain name. With it,
 * each is read once per index from 0 to count minus one, with the index appended to its name. The
 * first missing mandatory or rejected parameter stops binding and is reported through
 * missingParamName.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    class SmsHttpApiSendMsgCommandFactory : OzApi_CommandFactory
    {
        public SmsHttpApiSendMsgCommandFactory()
            : base(typeof(OzApi_Command_SendMessage), OzApi_ExecuteSms.Instance)
        {

        }

        protected override bool SetParametersFromHttpRequest(OzApi_Command command, OzApi_Context_HttpRequest r, out string missingParamName)
        {
            fixParametersForCompatibility(r.Request.RequestParamList);
            var requestParamList = r.Request.RequestParamList;
            upgradeActionToCommandForCompatibility(requestParamList);

            var paramDescriptions = GetHttpParameterDescriptions(command);
            if (!requestParamList.ContainsKey("messagecount"))
            {
                foreach (var paramDescription in paramDescriptions)
                {
                    if (!setParameter(command, paramDescription, requestParamList, string.Empty, out missingParamName))
                    {
                        return false;
                    }
                }
            }
            else
            {
                int messageCount;
                // A non-numeric "messagecount" is reported as the missing parameter.
                if (!int.TryParse(requestParamList["messagecount"], out messageCount))
                {
                    missingParamName = "messagecount";
                    return false;
                }

                // For example, with messagecount=2 a description named "recipient" is looked up as
                // "recipient0" and then "recipient1". A count of zero or less sets nothing and
                // succeeds.
                for (var i = 0; i < messageCount; i++)
                {
                    foreach (var paramDescription in paramDescriptions)
                    {
                        if (!setParameter(command, paramDescription, requestParamList, i.ToString(), out missingParamName))
                        {
                            return false;
                        }
                    }
                }
            }
            // On success no parameter name is reported.
            missingParamName = null;
            return true;
        }

        private void fixParametersForCompatibility(Dictionary<string, string> paramList)
        {
            // Iterates over a snapshot of the keys because the loop adds keys, and adding to a
            // Dictionary while enumerating its Keys throws. The misspelled original key is kept,
            // so "recepient0" yields both "recepient0" and "recipient0".
            foreach (var parameter in paramList.Keys.ToList())
            {
                if (parameter.StartsWith("recepient"))
                {
                    paramList.Add(parameter.Replace("recepient", "recipient"), paramList[parameter]);
                }
            }
        }

        private void upgradeActionToCommandForCompatibility(Dictionary<string, string> requestParamList)
        {
            if (requestParamList.ContainsKey("command") && !requestParamList.ContainsKey("action"))
            {
                requestParamList.Add("action", requestParamList["command"]);
            }
        }

        protected bool setParameter(OzApi_Command command, OzApi_ParamDescriptionOfObject paramDescription, Dictionary<string, string> requestParamList, string index, out string missingParamName)
        {
            missingParamName = null;

            var paramName = paramDescription.Name;

            // These names are never indexed, so in multi-message requests they are read from the
            // single unsuffixed key on every pass.
            if (paramName == "action" || paramName == "username" || paramName == "password" || paramName == "messagecount")
            {
                index = string.Empty;
            }

            var paramNameWithIndex = paramDescription.Name + index;

            if (!requestParamList.ContainsKey(paramNameWithIndex))
            {
                // An absent optional parameter is skipped without touching the command.
                if (paramDescription.Mandatory)
                {
                    missingParamName = paramNameWithIndex;
                    return false;
                }
                return true;
            }

            var param = requestParamList[paramNameWithIndex];

            // The command receives the indexed name, and a false result from SetParameter is
            // reported like a missing parameter.
            if (!command.SetParameter(paramNameWithIndex, param))
            {
                missingParamName = paramNameWithIndex;
                return false;
            }
            
            return true;
        }
    }
}
