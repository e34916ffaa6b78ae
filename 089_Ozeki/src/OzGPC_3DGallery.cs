/*
 * Renders child controls as a jQuery 3D gallery. OzGPC_3DGallery forwards each list call to its
 * OzGPC_3DGallery_Model, which keeps the items behind a lock and builds the markup from a copy of
 * the list, so child HTML is produced outside the lock. Disposal differs by method: RemoveAt and
 * RemoveRange always dispose removed items, Remove does unless told not to, and Clear only on
 * request. After Dispose the list is null, so every method returns early and GetItemsCopy gives an
 * empty list.
 */
using System;
using System.Collections.Generic;

namespace Ozeki;

[OzA_Model(typeof(OzGPC_3DGallery_Model), "3DGallery")]
public class OzGPC_3DGallery : OzGPC
{
    /// <summary>
    /// Null when the attached model is of another type; the wrapper methods dereference it with !
    /// and so expect the OzGPC_3DGallery_Model named in the OzA_Model attribute.
    /// </summary>
    private OzGPC_3DGallery_Model? Model => base.Model as OzGPC_3DGallery_Model;

    protected override List<OzHtmlHead> HeadElements()
    {
        return new List<OzHtmlHead>()
        {
            new OzHtmlHead_Script("jquery.3dgallery.js"),
            new OzHtmlHead_Script("modernizr.custom.3dgallery.js"),
            new OzHtmlHead_CSS("3DGalleryStyle.css")
        };
    }

    public OzGPC_3DGallery()
    {
        this.Class = "dg-container";
        // Calls the gallery() plugin on this element at page load, using the ID the control has
        // when the constructor runs, e.g. ID g1 gives $('#g1').gallery();.
        this.OnLoad = "$('#" + this.ID + "').gallery();";
    }

    public List<OzGPC> GetItemsCopy()
    {
        return this.Model!.GetItemsCopy();
    }

    public void Add(OzGPC value)
    {
        this.Model!.Add(value);
    }

    public void AddRange(IEnumerable<OzGPC> collection)
    {
        this.Model!.AddRange(collection);
    }

    public void Remove(OzGPC value, bool dispose = true)
    {
        this.Model!.Remove(value, dispose);
    }

    public void RemoveAt(int index)
    {
        this.Model!.RemoveAt(index);
    }

    public void RemoveRange(int index, int count)
    {
        this.Model!.RemoveRange(index, count);
    }

    public void Clear(bool isDispose = false)
    {
        this.Model!.Clear(isDispose);
    }
}

public class OzGPC_3DGallery_Model : OzGPC_Model
{
    /// <summary>
    /// Guards every read and write of _items.
    /// </summary>
    private readonly object _sync = new object();
    private List<OzGPC> _items = new List<OzGPC>();

    /// <summary>
    /// Emits a section holding div.dg-wrapper with one div.dg-wrapper-child-element per item, e.g.
    /// two items give two child divs.
    /// </summary>
    public override string GetHTML(OzHttpRequestParams? req = null)
    {
        List<OzGPC> items = this.GetItemsCopy();

        System.Text.StringBuilder str = new System.Text.StringBuilder();

        str.Append("<section id=\"").Append(this.ID).Append("\"");

        Append(str, this.Class);
        Append(str, this.Enabled);
        Append(str, this.Visibility);

        Append(str, this.CSS);
        Append(str, this.JS);

        str.Append(">");
        str.Append("<div class=\"dg-wrapper\">");

        for (int i = 0; i < items.Count; i++)
        {
            str.Append("<div class=\"dg-wrapper-child-element\">");
            OzGPC_3DGallery_Model.Append(str, items[i], req);
            str.Append("</div>");
        }

        str.Append("</div>");
        str.Append("</section>");

        return str.ToString();
    }

    public List<OzGPC> GetItemsCopy()
    {
        if (this._items == null)
        {
            return new List<OzGPC>();
        }

        lock (this._sync)
        {
            // Re-checked under the lock because Dispose can null the list after the first check.
            if (this._items == null)
            {
                return new List<OzGPC>();
            }

            // The caller gets its own list of the same item references and may change it without
            // locking.
            return new List<OzGPC>(this._items);
        }
    }

    public void Add(OzGPC value)
    {
        if (this._items == null)
        {
            return;
        }

        lock (this._sync)
        {
            if (this._items == null)
            {
                return;
            }

            this._items.Add(value);
        }
    }

    public void AddRange(IEnumerable<OzGPC> collection)
    {
        if (this._items == null)
        {
            return;
        }

        lock (this._sync)
        {
            if (this._items == null)
            {
                return;
            }

            this._items.AddRange(collection);
        }
    }

    public void Remove(OzGPC value, bool dispose = true)
    {
        if (this._items == null)
        {
            return;
        }

        lock (this._sync)
        {
            if (this._items == null)
            {
                return;
            }

            this._items.Remove(value);

            if (dispose)
            {
                // The value is disposed whether or not it was found in the list.
                value.Dispose();
                value = null!;
            }
        }
    }

    public void RemoveAt(int index)
    {
        if (this._items == null)
        {
            return;
        }

        lock (this._sync)
        {
            if (this._items == null)
            {
                return;
            }

            int n = this._items.Count;

            // Out-of-range indexes, and any index on an empty list, are ignored; a valid index
            // disposes its item, unless null, before removing it.
            if ((n > 0) && (index < n) && (index >= 0))
            {
                if (this._items[index] != null)
                {
                    this._items[index].Dispose();
                }

                this._items.RemoveAt(index);
            }
        }
    }

    public void RemoveRange(int index, int count)
    {
        if (this._items == null)
        {
            return;
        }

        lock (this._sync)
        {
            if (this._items == null)
            {
                return;
            }

            // A range running past the end is ignored whole, e.g. index 3 with count 2 on a
            // four-item list removes nothing.
            if (index + count > this._items.Count)
            {
                return;
            }

            int n = index + count;

            for (int i = index; i < n; i++)
            {
                if (this._items[i] != null)
                {
                    this._items[i].Dispose();
                    this._items[i] = null!;
                }
            }

            this._items.RemoveRange(index, count);
        }
    }

    public void Clear(bool isDispose = false)
    {
        if (this._items == null)
        {
            return;
        }

        lock (this._sync)
        {
            if (this._items == null)
            {
                return;
            }

            if (isDispose)
            {
                // Without isDispose the items are only detached and stay usable by other holders.
                foreach (OzGPC item in this._items)
                {
                    if (item != null)
                    {
                        item.Dispose();
                    }
                }
            }

            this._items.Clear();
        }
    }

    public override void Dispose()
    {
        if (this._items == null)
        {
            return;
        }

        // Clear(true) disposes every item first; nulling the list afterwards sends all later calls
        // down their early-return path.
        this.Clear(true);
        this._items = null!;

        base.Dispose();
    }
}
