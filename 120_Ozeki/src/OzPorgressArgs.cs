using System;

namespace Ozeki
{
    /// <summary>
    /// Progress of a job in percent (0..100).
    /// </summary>
    public class OzPorgressArgs : EventArgs
    {
        public int Percent { get; private set; }

        public OzPorgressArgs(int percent)
        {
            Percent = percent;
        }
    }
}
