/*
 * Keeps the li items of a list in a private List. Every read and write takes the private _sync
 * lock, and the read methods hand out copies rather than the list itself. GetHTML writes the tag
 * with its id, class, CSS, enabled, visibility and script attributes, then renders the items from
 * a snapshot and closes the tag.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    public class OzGPC_UL_Model : OzGPC_Model
    {
        /// <summary>
        /// Touched only inside lock (_sync); callers get copies, never this list.
        /// </summary>
        private List<OzGPC_LI> items;
        /// <summary>
        /// A lock object private to this model, used by every list operation below.
        /// </summary>
        private object _sync = new object();

        public OzGPC_UL_Model()
        {
            Tag = "ul";
            items = new List<OzGPC_LI>();
        }
        public void Add(OzGPC_LI value)
        {
            lock (_sync)
            {

                items.Add(value);
            }
        }
        public void AddRange(IEnumerable<OzGPC_LI> collection)
        {
            lock (_sync)
            {

                items.AddRange(collection);
            }
        }

        public void Insert(int index, OzGPC_LI item)
        {
            lock (_sync)
            {

                items.Insert(index, item);
            }
        }
        public void Remove(OzGPC_LI value)
        {
            lock (_sync)
            {

                items.Remove(value);
            }
        }
        public bool Contains(OzGPC_LI value)
        {
            lock (_sync)
            {

                return items.Contains(value);
            }
        }

        /// <summary>
        /// Returns a copy of the list taken under the lock, so callers can enumerate it outside the
        /// lock.
        /// </summary>
        public List<OzGPC_LI> GetItems()
        {
            lock (_sync)
            {

                return new List<OzGPC_LI>(items);
            }
        }

        public List<OzGPC_LI> GetRange(int index, int count)
        {
            lock (_sync)
            {
                // List<T>.GetRange returns a shallow copy of the range and throws when index and
                // count do not fit the list.
                return items.GetRange(index, count);
            }
        }

        public void RemoveAt(int index)
        {
            lock (_sync)
            {
                items.RemoveAt(index);
            }
        }
        public void RemoveRange(int index, int count)
        {
            lock (_sync)
            {

                items.RemoveRange(index, count);
            }
        }
        public void Clear()
        {
            lock (_sync)
            {

                items.Clear();
            }
        }

        /// <summary>
        /// Copies the items from index to the end: with five items, index 3 gives items 3 and 4. An
        /// index at or past Count gives an empty list, and a negative index throws from items[i].
        /// </summary>
        internal List<OzGPC_LI> GetElementsFromIndex(int index)
        {
            lock (_sync)
            {

                List<OzGPC_LI> list = new List<OzGPC_LI>();
                if (index >= items.Count)
                {
                    return list;
                }

                for (int i = index; i < items.Count; i++)
                {
                    list.Add(items[i]);
                }

                return list;
            }
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<" + Tag);
            // id
            if (!string.IsNullOrEmpty(ID))
            {
                Append(builder, "id=\"" + ID + "\"");
            }
            //class
            Append(builder, Class);
            //css
            Append(builder, CSS);

            Append(builder, Enabled);
            Append(builder, Visibility);

            //js
            Append(builder, JS);
            builder.Append(">");
            // Renders from a snapshot, so children render without _sync being held.
            Append(builder, GetItems(), req);
            builder.Append("</" + Tag + ">");

            return builder.ToString();
        }
        /// <summary>
        /// Walks a copy of the items taken under _sync.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            return IndexChildren(GetItems(), function);
        }
    }
}
