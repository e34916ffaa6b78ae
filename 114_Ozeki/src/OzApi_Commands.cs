using System;
using System.Linq;
using System.Xml.Linq;

namespace Ozeki
{
    /// <summary>
    /// The commands of the HTTP API (v1) and of OzML: one factory per command, under the command's
    /// lower-case name. Features add their commands when they register their types.
    /// </summary>
    public class OzApi_Commands : OzItemManager<OzApi_CommandFactory>
    {
        static readonly object _sync = new object();
        static OzApi_Commands _instance;

        public static OzApi_Commands Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzApi_Commands();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Adds a plain factory of the given command type, run by the given executor.
        /// </summary>
        public static void AddCommand(Type commandType, OzApi_Execute executor)
        {
            Instance.Add(new OzApi_CommandFactory(commandType, executor));
        }

        /// <summary>
        /// The factory of the command called by this name or one of its aliases (any letter case);
        /// null if there is none.
        /// </summary>
        public OzApi_CommandFactory FindFactory(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string id = name.ToLowerInvariant();
            if (ContainsKey(id))
                return this[id];
            return this.FirstOrDefault(f => f.CommandAliases != null && f.CommandAliases.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The command of an HTTP request, named by its "action" (or older "command") parameter.
        /// </summary>
        public OzApi_Command CreateCommand(OzApi_Context_HttpRequest r, out OzApi_CommandResultStandard error)
        {
            string name;
            if (!r.Request.RequestParamList.TryGetValue("action", out name))
                r.Request.RequestParamList.TryGetValue("command", out name);
            if (string.IsNullOrEmpty(name))
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, OzApi_ResponseManager.GetInstance().GetMessage(OzApi_ResponseCodes.InvalidParameter, new object[] { "action", "" }));
                return null;
            }

            OzApi_CommandFactory factory = FindFactory(name);
            if (factory == null)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotImplementedCommand, OzApi_ResponseManager.GetInstance().GetMessage(OzApi_ResponseCodes.NotImplementedCommand, new object[] { name }));
                return null;
            }
            return factory.CreateCommand(r, out error);
        }

        /// <summary>
        /// The command of an OzML element, named by the element.
        /// </summary>
        public OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
            string name = xElement.Name.LocalName;
            OzApi_CommandFactory factory = FindFactory(name);
            if (factory == null)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotImplementedCommand, OzApi_ResponseManager.GetInstance().GetMessage(OzApi_ResponseCodes.NotImplementedCommand, new object[] { name }));
                return null;
            }
            return factory.CreateCommand(xElement, out error);
        }
    }
}
