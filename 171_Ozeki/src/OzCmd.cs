/*
 * Provides a base for prefix-driven chat commands bound to a host. HandleCommand maps the prefix
 * followed by s, c, l or e to select, create, list and edit handlers that subclasses override,
 * while GetHelp and DisplayTitle print matching help lines and an HTML heading. The base handlers
 * do nothing, and IsCommandAvailable and HandleForm return fixed defaults.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    public class OzCmd
    {
        protected string prefixchar;
        protected string niceName;
        protected string niceNamePlural;
        public string DATA_Selected_ID;
        public OzChatParticipantHost Host;

        public OzCmd(OzChatParticipantHost host, string commandPrefix)
        {
            this.Host = host;
            this.prefixchar = commandPrefix;
        }

        public virtual void GetHelp(StringBuilder sb)
        {
            // niceName and niceNamePlural are not set in this class; if they are left null, they
            // concatenate as empty text.
            sb.AppendLine(prefixchar + "s - Select " + niceName);
            sb.AppendLine(prefixchar + "c - Create " + niceName);
            sb.AppendLine(prefixchar + "l - List " + niceNamePlural);
            sb.AppendLine(prefixchar + "e - Edit " + niceName);
        }

        public virtual bool HandleCommand(OzMessage msg, string text, string[] prms, OzSupportResponse response)
        {
            // Matching is exact and case-sensitive: with prefix 'p' only 'ps', 'pc', 'pl' and 'pe'
            // match. A match returns true even when the override does nothing.
            if (text == prefixchar + "s")
            {
                handle_Select(prms, response);
                return true;
            }
            else if (text == prefixchar + "c")
            {
                handle_Create(msg, prms, response);
                return true;
            }
            else if (text == prefixchar + "l")
            {
                handle_List(response);
                return true;
            }
            else if (text == prefixchar + "e")
            {
                handle_Edit(prms, response);
                return true;
            }

            return false;
        }

        protected virtual void handle_Create(OzMessage msg, string[] prms, OzSupportResponse response)
        {
        }

        protected virtual void handle_Select(string[] prms, OzSupportResponse response)
        {
        }

        protected virtual void handle_List(OzSupportResponse response)
        {
        }

        protected virtual void handle_Edit(string[] prms, OzSupportResponse response)
        {
        }

        public virtual void DisplaySelected(StringBuilder sb)
        {
        }

        public void DisplayTitle(StringBuilder sb)
        {
            // Wraps the capitalized nice name in a fixed-size dark banner for HTML replies.
            sb.AppendLine("<div style='background:#303060; color:white; width:280px; height: 22px; padding:3px; font-size:16px;'>");
            sb.AppendLine(CyneTraStrings.UcFirst(niceName));
            sb.AppendLine("</div>");
        }

        public virtual bool IsCommandAvailable()
        {
            return true;
        }

        /// <summary>
        /// Returns false, so forms are not claimed unless a subclass overrides this.
        /// </summary>
        public virtual bool HandleForm(OzMessage msg, OzManagedItem form, OzSupportResponse response)
        {
            return false;
        }
    }
}
