/*
 * Wraps log text in an HTML label that is built once in the constructor and returned unchanged by
 * every GetHTML call, with an optional CSS class.
 */
namespace Ozeki
{
    class OzGPC_LogLabel : OzGPC_Null
    {
        readonly string _html;
        public OzGPC_LogLabel(string value, string cssClass = null)
        {
            if (string.IsNullOrEmpty(cssClass))
            {
                _html = "<label>" + value + "</label>";
                return;
            }
            _html = $"<label class=\"{cssClass}\">{value}</label>";
        }
        public override string GetHTML(OzHttpRequestParams req = null)
        {
            return _html;
        }
    }
}
