/*
 * Wraps a text or component in a heading element; HeaderType stores the level only as the model's
 * tag name and reads it back from there.
 */
namespace Ozeki
{
    /// <summary>
    /// A heading (h1 to h6) around a text or a component.
    /// </summary>
    public class OzGPC_Header : OzGPC_Container
    {
        public OzGPC_Header(string text, OzHeaderType type = OzHeaderType.H1) : this(new OzGPC_Label(text), type)
        {
        }

        public OzGPC_Header(OzGPC content, OzHeaderType type = OzHeaderType.H1) : base(content)
        {
            HeaderType = type;
            Class = "Header";
        }

        public OzHeaderType HeaderType
        {
            // A tag such as "h3" gives '3' - '1' = 2, which the setter turns back into "h3"; a
            // missing tag, or one not two characters long, reads as H1.
            get { return Model?.Tag != null && Model.Tag.Length == 2 ? (OzHeaderType)(Model.Tag[1] - '1') : OzHeaderType.H1; }
            set { TagName = "h" + ((int)value + 1); }
        }
    }
}
