/*
 * Event data for a media key press, holding the pressed key and its source device; ToString
 * returns only the key name.
 */
using System;
using System.Security.Cryptography;

namespace Ozeki.Common
{
    public class OzMediaButtonEventArgs : EventArgs
    {
        public OzKeys MediaButtonPressed { get; private set; }

        public OzKeySource Device { get; private set; }

        /// <summary>
        /// Internal constructor, so these arguments are only created inside this assembly.
        /// </summary>
        internal OzMediaButtonEventArgs(OzKeys key, OzKeySource device)
        {
            MediaButtonPressed = key;
            Device = device;
        }

        public override string ToString()
        {
            return MediaButtonPressed.ToString();
        }
    }
}
