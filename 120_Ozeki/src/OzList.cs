using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A list used as a single form/config value; its text form is the items joined by commas,
    /// the form the string-line constructors of the derived lists split again.
    /// </summary>
    [Serializable]
    public class OzList<T> : List<T>
    {
        public OzList()
        {
        }

        public OzList(List<T> list) : base(list)
        {
        }

        public override string ToString()
        {
            return string.Join(",", this);
        }
    }
}
