/*
 * Fills a send-message command from an HTTP request's parameters. Before reading, it rewrites the
 * raw parameter list in place. Any key spelled with recepient gains a copy spelled recipient, and
 * a command or appsid value supplies action when action is absent. Without messagecount, each
 * described parameter is read once under its plain name. With it, each is read once per index from
 * 0 to messagecount-1, as recipient0, recipient1 and so on. Reading stops at the first missing
 * mandatory parameter or refused value, and that name is reported back.
 */
using Ozeki.Common;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki;

internal class OzHttpApi_CommandFactory_SendMsg : OzApi_CommandFactory
{
    public OzHttpApi_CommandFactory_SendMsg() : base(typeof(OzApi_Command_SendMessage), OzApi_ExecuteSms.Instance)
    {
    }

    protected override bool SetParametersFromHttpRequest(OzApi_Command command, OzApi_Context_HttpRequest r, out string missingParamName)
    {
        // Must run before the parameters are read, so the copies under corrected names exist when
        // they are looked up.
        fixParametersForCompatibility(r.Request.RequestParamList);
        var paramList = r.Request.RequestParamList;
        upgradeActionToCommandForCompatibility(paramList);

        var paramDescriptions = GetHttpParameterDescriptions(command);

        // the messagecount parameter controls the way the remaining parameters are to be read
        // if there is no messagecount parameter then the parameters will be read as each parameter peresenting exactly one element in their internal collection
        // it is only recommended in browser situations, or where all inputs produce one single result
        if (!paramList.ContainsKey("messagecount"))
        {
            foreach (var d in paramDescriptions)
            {
                if (!setParameter(command, d, paramList, string.Empty, out missingParamName))
                {
                    return false;
                }
            }

            missingParamName = null;
            return true;
        }

        // if the messagecount parameter is present, the remaining parameters are to be read as each parameter represents N element in their internal collection
        // each task will be created will be faily unique and only shares information from the mandatory parameters
        if (!int.TryParse(paramList["messagecount"], out var messageCount))
        {
            missingParamName = "messagecount";
            return false;
        }

        // A count of zero or less reads no parameters at all and still succeeds. Shared parameters
        // are read again for each index under their plain name.
        for (var i = 0; i < messageCount; i++)
        {
            foreach (var d in paramDescriptions)
            {
                if (!setParameter(command, d, paramList, i.ToString(), out missingParamName))
                {
                    return false;
                }
            }
        }

        missingParamName = null;
        return true;
    }

    private void fixParametersForCompatibility(Dictionary<string, string> paramList)
    {
        // The keys are copied first, because adding to the dictionary while walking its live key
        // collection would throw. For example, recepient5 gains a copy named recipient5.
        foreach (var key in paramList.Keys.ToList())
        {
            if (key.StartsWith("recepient"))
            {
                paramList.Add(key.Replace("recepient", "recipient"), paramList[key]);
            }
        }
    }

    private void upgradeActionToCommandForCompatibility(Dictionary<string, string> requestParamList)
    {
        // Command is checked before appsid, so appsid supplies action only when neither action nor
        // command was sent.
        if (requestParamList.ContainsKey("command") && !requestParamList.ContainsKey("action"))
        {
            requestParamList.Add("action", requestParamList["command"]);
        }

        if (requestParamList.ContainsKey("appsid") && !requestParamList.ContainsKey("action"))
        {
            requestParamList.Add("action", requestParamList["appsid"]);
        }
    }

    protected bool setParameter(OzApi_Command command, OzApi_ParamDescriptionOfObject paramDescription, Dictionary<string, string> requestParamList, string index, out string missingParamName)
    {
        missingParamName = null;

        var property = paramDescription.PropertyName;
        var propertyInfo = typeof(OzApi_Command_SendMessage).GetProperty(property);

        var name = paramDescription.Name;
        // These parameters are shared by all messages, so they are always looked up without an
        // index.
        if (name is "action" or "username" or "password" or "messagecount")
        {
            index = string.Empty;
        }

        var paramName = paramDescription.Name + index;

        // An absent optional parameter counts as success and leaves the property unset.
        if (!requestParamList.ContainsKey(paramName))
        {
            if (paramDescription.Mandatory)
            {
                missingParamName = paramName;
                return false;
            }

            return true;
        }

        var value = requestParamList[paramName];

        // Refused values, such as a repeated index or an unconvertible messagecount, are reported
        // under the missing-parameter name.
        if (!command.SetParameter(paramName, value))
        {
            missingParamName = paramName;
            return false;
        }

        return true;
    }
}
