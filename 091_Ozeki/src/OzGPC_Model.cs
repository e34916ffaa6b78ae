using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Linq;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// The data of one web GUI component that its HTML is built from. Class, CSS, JS, Enabled,
    /// Visibility and CustomData hold complete attribute texts (for example class="Oz"), so
    /// GetHTML only has to append them.
    /// </summary>
    public class OzGPC_Model : OzGPC_ModelBase
    {
        public string ID { get; set; }
        public string Class { get; set; }
        public string CSS { get; set; }
        public string JS { get; set; }
        public string Enabled { get; set; }
        public string Visibility { get; set; }
        public string CustomData { get; set; }
        public string TitleAttribute { get; set; }
        public string Tag { get; set; }
        public string Prefix { get; set; }
        public string Postfix { get; set; }

        /// <summary>
        /// Without a template of its own a model renders as a div holding every component and
        /// text property it declares, in declaration order.
        /// </summary>
        public virtual string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            sb.Append("<div id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, CustomData);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + WebUtility.HtmlEncode(TitleAttribute) + "'");
            sb.Append(">");

            foreach (PropertyInfo p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.DeclaringType == typeof(OzGPC_Model) || p.GetIndexParameters().Length > 0)
                    continue;
                object value;
                try { value = p.GetValue(this); } catch { continue; }
                if (value is OzGPC gpc)
                    Append(sb, gpc, req);
                else if (value is string s)
                    AppendEncoded(sb, s);
                else if (value is IList list)
                    Append(sb, list, req);
            }

            sb.Append("</div>");
            sb.Append(Postfix);
            return sb.ToString();
        }

        /// <summary>
        /// Calls function on each direct child component, stopping at the first true. A model
        /// without children has nothing to visit.
        /// </summary>
        public virtual bool IndexChildren(Func<OzGPC, bool> function)
        {
            return false;
        }

        protected bool IndexChildren(OzGPC child, Func<OzGPC, bool> function)
        {
            if (child == null || child.IsDisposed)
                return false;
            return function(child);
        }

        /// <summary>
        /// A list given as one child is visited as a component, not item by item.
        /// </summary>
        protected bool IndexChildren(OzGPC_List child, Func<OzGPC, bool> function)
        {
            return IndexChildren((OzGPC)child, function);
        }

        protected bool IndexChildren<TItem>(IEnumerable<TItem> children, Func<OzGPC, bool> function) where TItem : OzGPC
        {
            if (children == null)
                return false;
            foreach (TItem child in children.ToArray())
            {
                if (IndexChildren(child, function))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Appends an attribute text with a leading space; null or empty appends nothing.
        /// </summary>
        public static void Append(StringBuilder sb, string attribute)
        {
            if (string.IsNullOrEmpty(attribute))
                return;
            sb.Append(' ').Append(attribute);
        }

        /// <summary>
        /// Appends the HTML of a component rendered for this request.
        /// </summary>
        public static void Append(StringBuilder sb, OzGPC gpc, OzHttpRequestParams req)
        {
            if (gpc == null || gpc.IsDisposed)
                return;
            sb.Append(gpc.EvaluteToString(req));
        }

        public static void Append(StringBuilder sb, IList list, OzHttpRequestParams req)
        {
            if (list == null)
                return;
            for (int i = 0; i < list.Count; i++)
            {
                object item = list[i];
                if (item is OzGPC gpc)
                    Append(sb, gpc, req);
                else if (item is IOzEvaluate evaluate)
                    sb.Append(evaluate.EvaluteToString(req));
                else if (item != null)
                    AppendEncoded(sb, item.ToString());
            }
        }

        public static void Append(StringBuilder sb, List<OzGPC> list, OzHttpRequestParams req)
        {
            Append(sb, (IList)list, req);
        }

        public static void AppendEncoded(StringBuilder sb, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            sb.Append(WebUtility.HtmlEncode(text));
        }

        public override void Dispose()
        {
        }
    }
}
