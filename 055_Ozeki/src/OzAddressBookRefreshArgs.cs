/*
 * Carries the outcome of an address book refresh to event handlers: a Success, Failed or Unknown
 * state plus a message, both set at construction and read-only afterwards.
 */
using System;

namespace Ozeki
{
    public class OzAddressBookRefreshArgs : EventArgs
    {
        public enum State : byte
        {
            Success,
            Failed,
            Unknown,
        }

        public State RefreshState
        {
            get;
            private set;
        }
        public string Message
        {
            get;
            private set;
        }

        public OzAddressBookRefreshArgs(State state, string message)
        {
            this.RefreshState = state;
            this.Message = message;
        }
    }
}
