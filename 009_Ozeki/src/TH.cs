namespace Ozeki
{
    /// <summary>
    /// A text to show on a page; a label shows it through ToString.
    /// </summary>
    public class TH
    {
        private readonly string _text;

        public TH(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text ?? "";
        }
    }
}
