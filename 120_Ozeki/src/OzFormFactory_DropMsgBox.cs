/*
 * Form factory that keeps an OK popup message and optional OK and Cancel jump URLs, and passes
 * them to every auto-update form it builds.
 */
namespace Ozeki {
    public class OzFormFactory_DropMsgBox : OzFormFactory {


        private readonly string _popupMessageOnOK;
        private readonly string _jumpToUrlOnOK;
        private readonly string _jumpToUrlOnCancel;
        public OzFormFactory_DropMsgBox(string name, string popupMessageOnOK, string jumpToUrlOnOK = "", string jumpToUrlOnCancel = "") : base(name) {
            _popupMessageOnOK = popupMessageOnOK;
            _jumpToUrlOnOK = jumpToUrlOnOK;
            _jumpToUrlOnCancel = jumpToUrlOnCancel;
        }

        /// <summary>
        /// Passes the three stored strings unchanged, so empty URLs reach the form as empty
        /// strings.
        /// </summary>
        protected override OzGPC_GForm GetFormInstance()
        {
            return new OzGPC_GForm_AutoUpdate(_popupMessageOnOK, _jumpToUrlOnOK, _jumpToUrlOnCancel);
        }

    }
}
