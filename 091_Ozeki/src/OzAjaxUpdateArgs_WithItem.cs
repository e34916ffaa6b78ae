/*
 * Carries an item alongside the AJAX update arguments. The base class keeps the item as an object
 * next to a separately settable Type, and the generic subclass exposes the same stored value as T.
 */
using System;

namespace Ozeki
{
    public class OzAjaxUpdateArgs_WithItem : OzAjaxUpdateArgs
    {
        public Type Type
        {
            get;
            set;
        }

        public Object Item
        {
            get;
            protected set;
        }

        public OzAjaxUpdateArgs_WithItem() { }
        public OzAjaxUpdateArgs_WithItem(OzAjaxUpdateArgs args, object item) : base(args)
        {
            this.Item = item;
        }
        public OzAjaxUpdateArgs_WithItem(OzHttpRequestParams request, object item) : base(request)
        {
            this.Item = item;
        }
    }

    public class OzAjaxUpdateArgs_WithItemT<T> : OzAjaxUpdateArgs_WithItem
    {
        public T Item
        {
            // Each read casts the stored object. A value passed in through the object-typed
            // constructor that is not a T throws InvalidCastException here.
            get { return (T)base.Item; }
            protected set { base.Item = value; }
        }

        public OzAjaxUpdateArgs_WithItemT() { }
        public OzAjaxUpdateArgs_WithItemT(OzAjaxUpdateArgs_WithItem e) : base(e, e.Item) { }
        public OzAjaxUpdateArgs_WithItemT(OzAjaxUpdateArgs e, T value) : base(e, value) { }
        public OzAjaxUpdateArgs_WithItemT(OzAjaxUpdateArgs e, object value) : base(e, value) { }
    }
}
