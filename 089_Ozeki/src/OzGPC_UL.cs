/*
 * List component whose items are always wrapped in OzGPC_LI and stored in an OzGPC_UL_Model. Type
 * picks the tag: ul, or ol. Circle also sets a circle list style and refreshes CSS. The ULImage
 * overloads set a list-style image from a URL, an OzImg path or an image component's Src. Add,
 * insert and remove calls pass straight to the model. Dispose disposes every item before clearing
 * the list and disposing the base.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_UL_Model), "UL")]
    public class OzGPC_UL : OzGPC
    {
        /// <summary>
        /// Circle is not its own tag: it renders as ul with the circle bullet style applied.
        /// </summary>
        public enum Mode : byte
        {
            [OzA_NiceTypeName("Unordered")] UL,
            [OzA_NiceTypeName("Ordered")] OL,
            [OzA_NiceTypeName("Circle")] Circle
        }
        private OzGPC_UL_Model Model => base.Model as OzGPC_UL_Model;
        /// <summary>
        /// Backing field for Type; it is written only through the Type setter, which keeps the
        /// model tag in step.
        /// </summary>
        private OzGPC_UL.Mode _type;
        public OzGPC_UL(Mode type = Mode.UL)
        {
            Type = type;
        }
        /// <summary>
        /// Items are added before Type is set; a null list leaves the list empty.
        /// </summary>
        public OzGPC_UL(List<OzGPC_LI> items = null, Mode type = Mode.UL)
        {
            if (items != null)
            {
                foreach (OzGPC_LI item in items)
                {
                    Model.Add(item);
                }
            }
            Type = type;
        }
        public void AddItems(OzGPC_LI[] pageComponents)
        {
            foreach (OzGPC_LI pageComponent in pageComponents)
            {
                AddItem(pageComponent);
            }
        }
        /// <summary>
        /// Wraps any component in a new list item before adding it.
        /// </summary>
        public void AddItemGPC(OzGPC item)
        {
            AddItem(new OzGPC_LI(item));
        }
        public void AddItem(OzGPC_LI item)
        {
            Model.Add(item);
        }
        /// <summary>
        /// The string is escaped by the OzGPC_LI string constructor, not inserted as markup.
        /// </summary>
        public void AddItem(string item)
        {
            AddItem(new OzGPC_LI(item));
        }
        public void AddRange(IEnumerable<OzGPC_LI> collection)
        {
            Model.AddRange(collection);
        }
        /// <summary>
        /// These pass to List&lt;T&gt; methods, which throw ArgumentOutOfRangeException for an
        /// invalid index or range.
        /// </summary>
        public void RemoveAt(int index)
        {
            Model.RemoveAt(index);
        }
        public void RemoveRange(int index, int count)
        {
            Model.RemoveRange(index, count);
        }
        public void Clear()
        {
            Model.Clear();
        }
        public void Insert(int index, OzGPC_LI item)
        {
            Model.Insert(index, item);
        }
        public Mode Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                // Only the Circle case touches CSS. Switching back to UL or OL changes the tag but
                // leaves an earlier circle style in place.
                switch (value)
                {
                    case Mode.UL:
                        Model.Tag = "ul";
                        break;
                    case Mode.OL:
                        Model.Tag = "ol";
                        break;
                    case Mode.Circle:
                        // An unordered list with hollow circle bullets.
                        Model.Tag = "ul";
                        CSS.List.ListStyleType = ListStyleType.Circle;
                        RefreshStyle();
                        break;
                }
            }
        }
        //custom design of list
        public void ULImage(string url)
        {
            // The URL is inserted as it is, so ULImage("img/dot.png") sets list-style-image to
            // url('img/dot.png'). RefreshStyle pushes the change.
            CSS.List.ListStyleImage = "url('" + url + "')";
            RefreshStyle();
        }
        public void ULImage(OzImg image)
        {
            CSS.List.ListStyleImage = "url('" + image.Path + "')";
            RefreshStyle();
        }
        public void ULImage(OzGPC_Image image)
        {
            CSS.List.ListStyleImage = "url('" + image.Src + "')";
            RefreshStyle();
        }
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;
                if (Model != null)
                {
                    // GetItems returns a copy, so each item is disposed without holding the
                    // model's lock.
                    foreach (OzGPC_LI item in Model.GetItems())
                    {
                        item?.Dispose();
                    }
                    Model.Clear();
                }
                base.Dispose();
            }

        }
    }

}
