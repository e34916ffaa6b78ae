/*
 * Renders the base input markup with its type forced to "color", whatever type is passed in.
 */
namespace Ozeki
{
    public class OzGPC_ColorPicker_Model : OzGPC_Input_Model
    {
        protected override string GetHTML(string type, OzHttpRequestParams? req = null)
        {
            return base.GetHTML("color", req);
        }
        #region IDisposable

        #endregion
    }
}
