namespace Ozeki
{
    /// <summary>
    /// A short explanation shown under an input: a label in a smaller, grey text.
    /// </summary>
    public class OzGPC_Hint : OzGPC_Label
    {
        public OzGPC_Hint(string text) : base(text)
        {
            this.CSS.Text.FontSize = "12px";
            this.CSS.Color.ColorStr = "#777777";
            this.CSSUpdate();
        }
    }
}
