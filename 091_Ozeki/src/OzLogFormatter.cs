/*
 * Default log formatting returns the object's ToString text, so a null argument throws.
 */
using System;

namespace Ozeki
{
    public class OzLogFormatter
    {
        public virtual String Format(Object pdu)
        {
            return pdu.ToString();
        }
    }
}
