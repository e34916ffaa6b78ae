using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Inline style of one component: named rules kept in the order first set, written by ToString
    /// as "name: value; " text for a style attribute. The typed groups (Box, Text, Background ...)
    /// all read and write these same rules.
    /// </summary>
    public class CSSGenerator
    {
        private readonly OrderedDictionary<string, string> _rules = new OrderedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CSSGenerator()
        {
            Box = new BoxProperties(this);
            Text = new TextProperties(this);
            Background = new BackgroundProperties(this);
            Border = new OzBorderProperties(this);
            Color = new ColorProperties(this);
            Basic = new BasicUIProperties(this);
            Table = new TableProperties(this);
            List = new ListProperties(this);
            Image = new ImageProperties(this);
            Transform = new TransformProperties(this);
        }

        public BoxProperties Box { get; private set; }
        public TextProperties Text { get; private set; }
        public BackgroundProperties Background { get; private set; }
        public OzBorderProperties Border { get; private set; }
        public ColorProperties Color { get; private set; }
        public BasicUIProperties Basic { get; private set; }
        public TableProperties Table { get; private set; }
        public ListProperties List { get; private set; }
        public ImageProperties Image { get; private set; }
        public TransformProperties Transform { get; private set; }

        /// <summary>
        /// When true every rule is written with "!important"; null or false writes them plainly.
        /// </summary>
        public bool? IsImportant { get; set; }

        /// <summary>
        /// Sets a rule; a rule already set keeps its place. A null or empty value removes the rule.
        /// </summary>
        public void Add(string name, string value)
        {
            if (string.IsNullOrWhiteSpace(name)) return;
            name = name.Trim();
            lock (_rules)
            {
                if (string.IsNullOrEmpty(value))
                    _rules.Remove(name);
                else
                    _rules[name] = value.Trim();
            }
        }

        /// <summary>
        /// The value of the rule, or null when it is not set.
        /// </summary>
        public string GetProperty(string name)
        {
            if (name == null) return null;
            lock (_rules)
            {
                return _rules.TryGetValue(name.Trim(), out string value) ? value : null;
            }
        }

        public void Remove(string name)
        {
            if (name == null) return;
            lock (_rules)
            {
                _rules.Remove(name.Trim());
            }
        }

        /// <summary>
        /// Adds the rules of style text such as "color: red; margin: 0 auto". Parts without a colon
        /// are skipped; a trailing "!important" is kept as part of the value.
        /// </summary>
        public void BuildCSSFromString(string css)
        {
            if (string.IsNullOrEmpty(css)) return;
            foreach (string part in css.Split(';'))
            {
                int colon = part.IndexOf(':');
                if (colon <= 0) continue;
                Add(part.Substring(0, colon), part.Substring(colon + 1));
            }
        }

        /// <summary>
        /// Style attribute text, e.g. "color: red; margin: 0;". Double quotes in values become single
        /// quotes so the text fits inside style="...". No rules give an empty string.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            lock (_rules)
            {
                foreach (var rule in _rules)
                {
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(rule.Key).Append(": ").Append(rule.Value.Replace('"', '\''));
                    if (IsImportant == true && !rule.Value.Contains("!important"))
                        sb.Append(" !important");
                    sb.Append(';');
                }
            }
            return sb.ToString();
        }
    }
}
