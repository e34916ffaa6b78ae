/*
 * A checkbox bound to one message's Ignore flag: it starts from the flag and writes the box value
 * back to the flag on each client action.
 */
namespace Ozeki
{
    public class OzGPC_SmsIgnoreCheckbox : OzGPC_CheckBox
    {
        OzWallSmsMessage _sms;
        public OzGPC_SmsIgnoreCheckbox(OzWallSmsMessage sms)
        {
            _sms = sms;
            Value = _sms.Ignore;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            base.OnClientActionReceived(request);
            _sms.Ignore = Value;
        }

        /// <summary>
        /// Checks IsDisposed both before and after taking SYNC, so concurrent calls dispose only
        /// once.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_sms != null)
                {
                    _sms = null;
                }
                base.Dispose();
            }
        }
    }
}
