/*
 * Pairs the AJAX click arguments with the clicked status hint, so OzGPC_StatusHint can run that
 * hint's click action with the original request.
 */
namespace Ozeki
{
    public class OzAjaxUpdateArgsWithTrayStatusHint : System.EventArgs
    {
        #region Fields
        public OzTrayStatusHint StatusHint;
        public OzAjaxUpdateArgs EventArgs;

        #endregion

        public OzAjaxUpdateArgsWithTrayStatusHint(OzAjaxUpdateArgs eventArgs, OzTrayStatusHint statusHint)
        {
            StatusHint = statusHint;
            EventArgs = eventArgs;
        }
    }
}
