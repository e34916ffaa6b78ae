/*
 * Holds a menu branch's entries in a locked list and renders the branch as a list item with a
 * dropdown-toggle anchor around the label row, followed by a dropdown list of the entries. Reads
 * of the entries go through ItemsCopy, a snapshot taken under the lock, so callers can walk it
 * while other code adds or replaces entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzGPC_SubMenuItem_Model : OzGPC_Model
    {
        private List<OzGPC> _items;

        public OzGPC_SubMenuItem_Model()
        {
            _items = new List<OzGPC>();
        }

        public OzGPC_List Label { get; set; }

        public string Style { get; set; }

        public List<OzGPC> ItemsCopy { get { lock (_items) return _items.ToList(); } }

        public void AddItem(OzGPC item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
        }

        /// <summary>
        /// Replaces every slot holding that exact reference; if nothing matches, the list is
        /// unchanged.
        /// </summary>
        public void ReplaceItem(OzGPC item, OzGPC replaceTo)
        {
            lock (_items)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i] == item)
                    {
                        _items[i] = replaceTo;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes each entry and then empties the list, whereas ClearItems only empties it, as
        /// the top-level menu's rebuild does.
        /// </summary>
        public void DisposeItems()
        {
            lock (_items)
            {
                foreach (OzGPC gpc in _items)
                {
                    gpc.Dispose();
                }
                _items.Clear();
            }
        }

        public void ClearItems()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }

        public OzGPC_Label UserName { get; set; }

        public OzGPC_SubMenuItem.OzMenuPosition Position { get; set; }

        public string OnClickJS { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder strB = new StringBuilder();
            strB.Append("<li");
            Append(strB, base.Class);
            Append(strB, base.JS);
            strB.Append(">");

            if (OnClickJS == null)
            {
                OnClickJS = string.Empty;
            }

            // For an upward menu, the stored OnClickJS is replaced by the drop-up click handler
            // before it is written into the anchor.
            if (Position == OzGPC_SubMenuItem.OzMenuPosition.Up)
            {
                OnClickJS = " onclick =\"WindowsMenuDropUp(this);\" ";
            }

            strB.Append("<a href=\"#\" class=\"dropdown-toggle\" data-toggle=\"dropdown\"" 
                + OnClickJS + ">");

            Append(strB, Label, req);
            strB.Append("</a>" + 
              "<ul class=\"dropdown-menu ");

            Append(strB, Style);
            strB.Append("\">");

            Append(strB, ItemsCopy, req);

            strB.Append("</ul></li>");
            return strB.ToString();
        }
    }
}
