using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Ozeki.OzML
{
    /// <summary>
    /// Turns OzML text into commands. A Response (or ozml) root holds the commands as its child
    /// elements; any other root is one command itself (a Request, for example). Each element
    /// becomes the command its name selects among the registered command factories.
    /// </summary>
    public class OzMLCommandParser
    {
        static readonly string[] ContainerNames = { "response", "ozml" };

        /// <summary>
        /// Null with the error when the XML cannot be read or an element is not a valid command;
        /// otherwise the commands in document order (empty when there are none).
        /// </summary>
        public List<OzApi_Command> ParseResponseXmlCommands(string ozml, out OzApi_CommandResultStandard error)
        {
            XElement root;
            try
            {
                root = XDocument.Parse(ozml).Root;
            }
            catch (XmlException e)
            {
                error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.ParseError, "Invalid OzML: " + e.Message);
                return null;
            }

            IEnumerable<XElement> elements = IsContainer(root) ? root.Elements() : new[] { root };
            var commands = new List<OzApi_Command>();
            foreach (XElement element in elements)
            {
                OzApi_Command command = OzApi_Commands.Instance.CreateCommand(element, out error);
                if (command == null || (error != null && error.Code != (int)OzApi_ResponseCodes.Ok))
                {
                    if (error == null)
                    {
                        error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.NotImplementedCommand, "Unknown OzML command: " + element.Name.LocalName);
                    }
                    return null;
                }
                commands.Add(command);
            }
            error = new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
            return commands;
        }

        public static bool IsContainer(XElement element)
        {
            return ContainerNames.Contains(element.Name.LocalName.ToLowerInvariant());
        }
    }
}
