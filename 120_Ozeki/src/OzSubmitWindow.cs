using System;

namespace Ozeki
{
    /// <summary>
    /// Base class of a submit window
    /// </summary>
    public class OzSubmitWindow
    {
        private Action WindowOpen;
        private Action WindowFull;

        /// <summary>
        /// Window size
        /// </summary>
        public int WindowSize { get; private set; }
        /// <summary>
        /// Window item count
        /// </summary>
        public int WindowItemCount { get; private set; }

        /// <summary>
        /// Gets an instance of a OzSubmitWindow class
        /// </summary>
        /// <param name="windowSize">Window size</param>
        /// <param name="windowOpen">Action of the window open</param>
        /// <param name="windowFull">Action of the window full</param>
        public OzSubmitWindow(int windowSize, Action windowOpen, Action windowFull)
        {
            // Zero or a negative size means no limit, and is stored as int.MaxValue.
            WindowSize = windowSize;
            if (WindowSize <= 0)
                WindowSize = int.MaxValue;
            WindowItemCount = 0; 
            WindowOpen = windowOpen;
            WindowFull = windowFull;
            // Called at once, so the owner begins in the open state before any item is added.
            windowOpen();
        }

        /// <summary>
        /// Add an item in to the window
        /// </summary>
        /// <returns>Window is open</returns>
        public bool AddToWindow()
        {
            lock (this)
            {
                // Count only goes up here, so adding past the size skips the full callback and
                // keeps returning true once the count exceeds WindowSize.
                WindowItemCount++;
                // WindowFull fires on the exact step that reaches the size. With a size of 3, the
                // third add fires it and returns false.
                if (WindowSize == WindowItemCount)
                    WindowFull();
                return !(WindowSize == WindowItemCount);
            }
        }

        /// <summary>
        /// Removes an item from the window
        /// </summary>
        public void RemoveFromWindow()
        {
            lock (this)
            {
                WindowItemCount--;
                // Reopens only on the step from full to one below; with a size of 3, going from 3
                // to 2 calls WindowOpen, going from 2 to 1 does not.
                if (WindowItemCount == WindowSize - 1)
                    WindowOpen();
            }
        }

        /// <summary>
        /// Checks if the window is open
        /// </summary>
        /// <returns>Stated if the window is open</returns>
        public bool IsWindowOpen()
        {
            return (WindowSize > WindowItemCount);
        }

        /// <summary>
        /// Clears the window count
        /// </summary>
        public void Clear()
        {
            // Resets the count and fires WindowOpen if the window was full, under the lock used
            // by add and remove.
            lock (this)
            {
                bool wasFull = !IsWindowOpen();
                WindowItemCount = 0;
                if (wasFull)
                    WindowOpen();
            }
        }
    }
}
