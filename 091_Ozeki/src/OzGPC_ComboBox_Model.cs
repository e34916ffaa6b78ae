/*
 * Select-box model that renders its option list inside a select element and exposes the options
 * for child traversal and disposal. Every access to the list locks on the list itself, and
 * rendering and traversal work on a copy, so options added from another thread don't disturb the
 * loop while the markup is built.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A select element with its options.
    /// </summary>
    public class OzGPC_ComboBox_Model : OzGPC_Input_Model
    {
        public List<OzGPC_Option> Options { get; set; } = new List<OzGPC_Option>();

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            // The name is HTML-encoded, and a null name becomes an empty attribute.
            sb.Append("<select id=\"").Append(ID).Append("\" name=\"").Append(WebUtility.HtmlEncode(Name ?? "")).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, CustomData);
            Append(sb, Required);
            Append(sb, Visibility);
            Append(sb, Enabled);
            // Any non-null IsReadOnly, whatever its value, adds disabled, since a select element
            // has no readonly attribute.
            if (IsReadOnly != null)
                Append(sb, "disabled");
            sb.Append('>');
            // Reads the property once, so a replacement of the list can't swap it between the null
            // check and the lock.
            List<OzGPC_Option> options = Options;
            if (options != null)
                lock (options)
                    foreach (OzGPC_Option option in options.ToArray())
                        Append(sb, option, req);
            sb.Append("</select>");
            sb.Append(Postfix);
            return sb.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            List<OzGPC_Option> options = Options;
            if (options == null)
                return false;
            List<OzGPC_Option> copy;
            lock (options)
                copy = new List<OzGPC_Option>(options);
            return IndexChildren(copy, function);
        }

        public override void Dispose()
        {
            List<OzGPC_Option> options = Options;
            if (options != null)
            {
                lock (options)
                {
                    // Each option is disposed and the list is emptied while the lock is held, so
                    // no render can see half-disposed options.
                    foreach (OzGPC_Option option in options)
                        option.Dispose();
                    options.Clear();
                }
            }
            base.Dispose();
        }
    }
}
