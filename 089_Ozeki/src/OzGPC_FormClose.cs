namespace Ozeki
{
    /// <summary>
    /// Ends the form that an OzGPC_FormOpen before it in the same list began.
    /// </summary>
    public class OzGPC_FormClose : OzGPC
    {
        public override string GetHTML(OzHttpRequestParams r = null)
        {
            return "</form>";
        }
    }
}
