/*
 * Builds OzApi_Command_Array commands: after the base factory creates the command, the trimmed
 * text of each <item> child becomes one entry in Items, and blank items are skipped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Factories
{
    class ArrayCommandFactory : OzApi_CommandFactory
    {
        public ArrayCommandFactory()
            : base(typeof(OzApi_Command_Array), OzApi_ExecutePbx.Instance)
        {
        }

        public override OzApi_Command CreateCommand(XElement xElement, out OzApi_CommandResultStandard error)
        {
            var cmd = base.CreateCommand(xElement, out error);
            // On a base failure the command comes back as is, together with the error, and item
            // parsing is skipped.
            if (error.Code != (int)OzApi_ResponseCodes.Ok)
            {
                return cmd;
            }

            var items = new List<object>();

            // Matches only direct children named exactly item, case-sensitively; values stay
            // strings, so <item> 5 </item> adds "5".
            foreach (var i in xElement.Elements("item"))
            {
                var value = i.Value.Trim();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    items.Add(value);
                }

            }

            ((OzApi_Command_Array) cmd).Items = items;
            return cmd;
        }
    }
}
