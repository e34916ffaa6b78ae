/*
 * Event data holding a progress value together with the list of items that belong to that progress
 * step.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzProgressChangedArgs<T> : EventArgs
    {
        public double Progress { get; private set; }

        public List<T> SubItems { get; private set; }

        public OzProgressChangedArgs(double progress,List<T>items)
        {
            this.Progress = progress;
            this.SubItems = items;
        }
    }
}
