namespace Ozeki
{
    /// <summary>
    /// An input of type submit.
    /// </summary>
    public class OzGPC_Submit_Model : OzGPC_Input_Model
    {
        protected override string GetHTML(string type, OzHttpRequestParams req = null)
        {
            return base.GetHTML("submit", req);
        }
    }
}
