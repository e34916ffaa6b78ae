/*
 * Event arguments that carry one OzContact to an event handler.
 */
using System;

namespace Ozeki
{
    public class OzContactArgs : EventArgs
    {
        public OzContact Contact;

        public OzContactArgs(OzContact contact)
        {
            this.Contact = contact;
        }
    }
}
