/*
 * Builds a Call command from an XML element. Each child element is built through the shared
 * command registry and wrapped by the call, then the element's own parameters are applied.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Ozeki
{
	internal class CallCommandFactory : OzApi_CommandFactory
	{
		public CallCommandFactory() : base(typeof(Ozeki.OzML.Commands.OzApi_Command_Call), OzApi_ExecutePbx.Instance)
		{
		}
		public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
		{
			// Stays null when the element has no children, so the call receives null rather than
			// an empty list.
			List<OzApi_Command> childCommands = null;
			if (xElement.HasElements)
			{
				childCommands = new List<OzApi_Command>();
				foreach (XElement childXElement in xElement.Elements())
				{
					// One failed child stops the whole build and returns null, with error as the
					// child set it.
					OzApi_Command childCommand = OzApi_Commands.Instance.CreateCommand(childXElement, out error);
					if (childCommand == null)
						return null;					
					childCommands.Add(childCommand);
				}
			}
			Ozeki.OzML.Commands.OzApi_Command_Call c = new Ozeki.OzML.Commands.OzApi_Command_Call(childCommands);
			return SetParametersXml(xElement, out error, c);
		}
	}
}
