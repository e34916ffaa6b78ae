using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Range change event handler.
    /// </summary>
    public class RangeChangedEventHandler : EventArgs
    {
        /// <summary>
        /// Gets a instance of the range.
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        public double Range { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="RangeChangedEventHandler"/> class.
        /// </summary>
        /// <param name="range">The range.</param>
        public RangeChangedEventHandler(double range)
        {
            Range = range;
        }
    }
}
