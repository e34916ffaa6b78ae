/*
 * A clickable container that flips a checked state on each click, showing a check-mark background
 * image while checked. It raises OnChecked or OnUnChecked only when the state actually changes.
 */
using System;

namespace Ozeki
{
    public class OzGPC_CheckDiv : OzGPC_Container
    {
        public event EventHandler<EventArgs> OnChecked;
        public event EventHandler<EventArgs> OnUnChecked;

        bool _isChecked = false;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            { 
                // Setting the current value again returns early, so no style refresh or event
                // happens.
                if (_isChecked == value) return;
                _isChecked = value;
                SetCheck();
            }
        }

        public OzGPC_CheckDiv() : base()
        {
            AddClass("CheckContent");
            JS.Script.InitScript(OzScriptType.OnClick);
        }

        public void Check()
        {
            IsChecked = true;
        }

        public void UnCheck()
        {
            IsChecked = false;
        }

        private void SetCheck()
        {
            if (IsChecked) {
                CSS.Background.Image = "url('CheckDiv/Images/grey_check.svg');";
                RefreshStyle();
                CallOnChecked();
            }
            else
            {
                CSS.Background.RemoveCSS(BackgroundPropertiesEnum.Image);
                RefreshStyle();
                CallOnUnChecked();
            }
        }

        /// <summary>
        /// Each click inverts the state through the property, which fires the matching event.
        /// Continue lets the click propagate further.
        /// </summary>
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            IsChecked = !IsChecked;
            return OzEventPropagation.Continue;
        }

        //event call-based functions
        private void CallOnChecked()
        {
            // An exception thrown by a handler is logged at error level instead of reaching the
            // click that caused it.
            OnChecked.Raise(this, (exception) =>
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, "Error occured at raising event OnChecked in OzGPC_CheckDiv. Reason: ", exception.Message);
            });
        }

        private void CallOnUnChecked()
        {
            OnUnChecked.Raise(this, (exception) =>
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, "Error occured at raising event OnUnChecked in OzGPC_CheckDiv. Reason: ", exception.Message);
            });
        }
    }
}
