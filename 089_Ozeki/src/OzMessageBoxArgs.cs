/*
 * Event arguments for an Ajax update that carry a message box result, optionally along with the
 * originating request.
 */
namespace Ozeki
{
    public class OzMessageBoxArgs : OzAjaxUpdateArgs
    {
        public OzMessageBoxResult Result { get; private set; }

        public OzMessageBoxArgs(OzMessageBoxResult result)
            : base()
        {
            this.Result = result;
        }

        public OzMessageBoxArgs(OzHttpRequestParams request, OzMessageBoxResult result)
            : base(request)
        {
            this.Result = result;
        }

    }
}
