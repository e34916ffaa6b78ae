/*
 * Fieldset model built on the container: the Title component goes into a legend ahead of the
 * content, and both are offered to child traversal, title first.
 */
using System;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// A fieldset with its title as legend.
    /// </summary>
    public class OzGPC_GroupBox_Model : OzGPC_Container_Model
    {
        public OzGPC Title { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            var sb = new StringBuilder();
            sb.Append(Prefix);
            sb.Append("<fieldset id=\"").Append(ID).Append("\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, Visibility);
            Append(sb, CustomData);
            sb.Append('>');
            // No legend element is written when Title is null.
            if (Title != null)
            {
                sb.Append("<legend>");
                Append(sb, Title, req);
                sb.Append("</legend>");
            }
            Append(sb, Content, req);
            sb.Append("</fieldset>");
            sb.Append(Postfix);
            return sb.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            // When the traversal of the title reports true, the content is not visited.
            if (IndexChildren(Title, function)) return true;
            return IndexChildren(Content, function);
        }

        public override void Dispose()
        {
            // The title is always disposed, whatever its IsAutoDisposable says. The content is
            // disposed in the base Dispose only when it is auto-disposable.
            Title?.Dispose(); Title = null;
            base.Dispose();
        }
    }
}
