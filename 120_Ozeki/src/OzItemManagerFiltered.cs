/*
 * Presents a filtered subset of another item manager. Reads go through Source with the filter
 * applied, writes are forwarded to Source unchanged, and Source's events are re-raised only for
 * items that pass the filter. Source is the manager given to the constructor. When none is set, it
 * is the default manager of T, fetched and subscribed to on first use. The filter is kept both as
 * an expression, for queries, and compiled, for testing single items.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A view of the items of another manager (the default manager of T unless given) that pass
    /// a filter. Adds, updates and removals go to that manager; its events are passed on for the
    /// items in view.
    /// </summary>
    [DataContract(Name = "OzItemManagerFilteredOf{0}", Namespace = "Ozeki")]
    public class OzItemManagerFiltered<T> : OzItemManager<T> where T : OzManagedItem, new()
    {
        private OzItemManager<T> _source;
        private Func<T, bool> _match;
        private Expression<Func<T, bool>> _filter;

        public OzItemManagerFiltered()
        {
        }

        public OzItemManagerFiltered(OzItemManager<T> source, Expression<Func<T, bool>> filter)
        {
            Filter = filter;
            attach(source);
        }

        public Expression<Func<T, bool>> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                // The compiled copy tests single items in events and lookups. The expression
                // itself is kept so Select can pass it to the query.
                _match = value == null ? null : value.Compile();
            }
        }

        public OzItemManager<T> Source
        {
            get
            {
                if (_source == null)
                {
                    // Attaching subscribes to the source's events, so a view built with the
                    // parameterless constructor starts passing events on only after Source is
                    // first read.
                    attach(OzDefaultItemManagerList.GetDefaultItemManager<T>());
                }
                return _source;
            }
        }

        private void attach(OzItemManager<T> source)
        {
            _source = source;
            if (_source != null)
            {
                _source.OnItemAdded += source_OnItemAdded;
                _source.OnItemUpdated += source_OnItemUpdated;
                _source.OnItemDeleted += source_OnItemDeleted;
            }
        }

        private bool inView(T item)
        {
            // A null filter lets every non-null item through.
            return item != null && (_match == null || _match(item));
        }

        private void source_OnItemAdded(object sender, OzEventArgs<T> e)
        {
            if (inView(e.Item)) CallOnItemAdded(e.Item);
        }

        private void source_OnItemUpdated(object sender, OzEventArgs<T> e)
        {
            if (inView(e.Item)) CallOnItemUpdated(e.Item, true);
        }

        private void source_OnItemDeleted(object sender, OzEventArgs<T> e)
        {
            if (inView(e.Item)) CallOnItemDeleted(e.Item, true);
        }

        public override int Count
        {
            // Count runs the whole filtered query, so its cost grows with the source.
            get { return Select().Length; }
        }

        protected override bool OwnsItems
        {
            get { return false; }
        }

        protected override bool TryGetItem(string id, out T item)
        {
            // An ID that exists in the source but fails the filter reads as missing.
            item = Source == null ? null : Source[id];
            if (!inView(item))
            {
                item = null;
                return false;
            }
            return true;
        }

        public override OzQuery<T> Select()
        {
            if (Source == null)
            {
                return new OzMemoryQuery<T>(new List<T>());
            }
            OzQuery<T> q = Source.Select();
            // Without a filter, the source's query is returned as it is.
            return _filter == null ? q : q.Where(_filter);
        }

        public override bool MasterAdd(T item, OzUpdateEventType eventMode, out string errorMessage)
        {
            if (Source == null)
            {
                errorMessage = "There is no manager for " + typeof(T).Name + ".";
                return false;
            }
            // Adds go to the source without filtering, so an added item that fails the filter is
            // stored there but does not appear in this view.
            return Source.MasterAdd(item, eventMode, out errorMessage);
        }

        public override bool MasterUpdate(T item, bool raiseEvent = true)
        {
            return Source != null && Source.MasterUpdate(item, raiseEvent);
        }

        public override bool MasterRemove(T item, bool raiseEvent, bool DisposeAfterRemove)
        {
            return Source != null && Source.MasterRemove(item, raiseEvent, DisposeAfterRemove);
        }
    }
}
