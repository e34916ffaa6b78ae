/*
 * Model for an element wrapping one child component. GetHTML writes the tag, falling back to div
 * when Tag is empty, with its shared attributes and the child's markup inside. IndexChildren hands
 * that child to the traversal, and Dispose detaches it, disposing it only when it is
 * auto-disposable.
 */
using System;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// An element (a div unless Tag names another) holding one child component.
    /// </summary>
    public class OzGPC_Container_Model : OzGPC_Model
    {
        public OzGPC Content { get; set; }

        public OzGPC_Container_Model()
        {
            Tag = "div";
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            string tag = string.IsNullOrEmpty(Tag) ? "div" : Tag;
            var sb = new StringBuilder();
            sb.Append(Prefix);
            sb.Append('<').Append(tag);
            // The id attribute is left out when ID is empty, unlike the button and select models,
            // which always write it.
            if (!string.IsNullOrEmpty(ID)) Append(sb, "id=\"" + ID + "\"");
            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, Enabled);
            Append(sb, Visibility);
            Append(sb, JS);
            Append(sb, CustomData);
            if (!string.IsNullOrEmpty(TitleAttribute)) Append(sb, "title='" + System.Net.WebUtility.HtmlEncode(TitleAttribute) + "'");
            sb.Append('>');
            Append(sb, Content, req);
            sb.Append("</").Append(tag).Append('>');
            sb.Append(Postfix);
            return sb.ToString();
        }

        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return IndexChildren(Content, function);
        }

        public override void Dispose()
        {
            OzGPC content = Content;
            // Content is cleared before the child is disposed, so the model no longer refers to
            // it. A child not marked auto-disposable is detached but not disposed.
            Content = null;
            if (content != null && content.IsAutoDisposable)
                content.Dispose();
            base.Dispose();
        }
    }
}
