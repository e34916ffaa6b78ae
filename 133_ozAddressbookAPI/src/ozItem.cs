/*
 * Base for contacts and groups. Equals compares only names, ordinal and case-sensitive, so
 * List.Contains and Find treat items with equal names as the same whatever their Ids. CompareTo
 * sorts by name, then by Id.
 */
using System;

namespace ozAddressbookAPI
{
    [Serializable]
    public class ozItem : IComparable
    {
        public string Id { set; get; }
        public string Name { set; get; }

        public override bool Equals(Object obj)
        {
            var item = obj as ozItem;
            if (item == null)
            {
                return false;
            }

            // A null name on either side makes items unequal, even to themselves.
            if (item.Name == null || Name == null)
                return false;

            return Name.Equals(item.Name);
        }

        public int CompareTo(object obj)
        {
            var item = obj as ozItem;
            if (item == null)
            {
                // A null or non-ozItem argument gets -1, which places this item first.
                return -1;
            }

            if (Name == null)
                return 1;

            // Example: two "Anna" items with Ids "a1" and "b2" are ordered by Id, so "a1" comes
            // first.
            return Name.CompareTo(item.Name) != 0 ? Name.CompareTo(item.Name) : Id.CompareTo(item.Id);
        }
    }
}
