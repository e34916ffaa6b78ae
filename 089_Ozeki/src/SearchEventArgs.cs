/*
 * Ajax event arguments for a search click, carrying the joined suggestion string as Values.
 */
namespace Ozeki
{
    public class SearchEventArgs : OzAjaxUpdateArgs
    {
        public string Values { get; private set; }

        public SearchEventArgs(OzHttpRequestParams request, string value) : base(request)
        {
            Values = value;
        }
    }
}
