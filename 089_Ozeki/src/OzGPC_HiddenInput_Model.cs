namespace Ozeki
{
    /// <summary>
    /// An input of type hidden.
    /// </summary>
    public class OzGPC_HiddenInput_Model : OzGPC_Input_Model
    {
        protected override string GetHTML(string type, OzHttpRequestParams req = null)
        {
            return base.GetHTML("hidden", req);
        }
    }
}
