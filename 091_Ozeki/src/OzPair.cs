/*
 * Holds two values side by side in public, writable fields: one class stores them as plain
 * objects, and the generic class keeps their declared types.
 */
using System;


namespace Ozeki
{
    [Serializable]
    public sealed class OzPair
    {
        public object First;
        public object Second;

        public OzPair(object first, object second)
        {
            First = first;
            Second = second;
        }

        public OzPair()
        {

        }
    }

    [Serializable]
    public sealed class OzPair<T, K>
    {
        public T First;
        public K Second;

        public OzPair(T first, K second)
        {
            First = first;
            Second = second;
        }

        /// <summary>
        /// Leaves First and Second at their type defaults, such as null or zero, until they are
        /// assigned.
        /// </summary>
        public OzPair()
        {

        }
    }
}
