/*
 * Event arguments that carry one JPEGData frame, set once by the internal constructor.
 */
using System;
using Ozeki.Media;
using Ozeki;

namespace Ozeki.Media
{
    internal class JPEGReceivedEventArgs : EventArgs
    {
        public JPEGData Data { get; private set; }
        internal JPEGReceivedEventArgs(JPEGData data)
        {
            Data = data;
        }
    }
}
