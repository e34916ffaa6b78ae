namespace Ozeki
{
    /// <summary>
    /// What a text box accepts: any text, or a whole number.
    /// </summary>
    public enum TextBoxType
    {
        Text,
        Integer
    }
}
