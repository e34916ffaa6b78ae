/*
 * Event argument types for grid and item changes. Most extend OzAjaxUpdateArgs, so a handler gets
 * the session, request parameters and response along with the affected rows or items. OzItemArgs
 * instead extends plain EventArgs and carries only an object. Values are set through constructors
 * and are read-only afterwards, except TableSelectionChangedArgs.CurrentRow, which any holder may
 * assign.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Ozeki
{
    public class TableSelectionChangedArgs : OzAjaxUpdateArgs
    {
        public OzGPC_GridTableRow PreviousItem { get; private set; }
        public OzGPC_GridTableRow CurrentItem { get; private set; }
        /// <summary>
        /// The only settable property here. No constructor assigns it, so it stays null until a
        /// caller sets it.
        /// </summary>
        public OzGPC_GridTableRow CurrentRow { get; set; }

        public TableSelectionChangedArgs(OzHttpSession session, Dictionary<string, string> parameters, OzHttpResp response, OzGPC_GridTableRow previousItem, OzGPC_GridTableRow currentItem)
            : base(session, parameters, response)
        {
            PreviousItem = previousItem;
            CurrentItem = currentItem;
        }

        /// <summary>
        /// Used when there is no previous selection, so PreviousItem stays null.
        /// </summary>
        public TableSelectionChangedArgs(OzHttpSession session, Dictionary<string, string> parameters, OzHttpResp response, OzGPC_GridTableRow currentItem)
            : base(session, parameters, response)
        {
            CurrentItem = currentItem;
        }

        /// <summary>
        /// Without session, parameters and response, these constructors go through the base
        /// parameterless constructor.
        /// </summary>
        public TableSelectionChangedArgs(OzGPC_GridTableRow previousItem, OzGPC_GridTableRow currentItem)
        {
            PreviousItem = previousItem;
            CurrentItem = currentItem;
        }

        public TableSelectionChangedArgs(OzGPC_GridTableRow currentItem)
        {
            CurrentItem = currentItem;
        }
    }

    public class ItemDeletedArgs<T> : OzAjaxUpdateArgs
    {
        /// <summary>
        /// Holds the list reference given to the constructor, so several deleted items arrive in
        /// one event.
        /// </summary>
        public List<T> Items { get; private set; }

        public ItemDeletedArgs(OzHttpSession session, Dictionary<string, string> parameters, OzHttpResp response, List<T> items)
            : base(session, parameters, response)
        {
            Items = items;
        }
    }

    public class ItemInsertedArgs<T> : OzAjaxUpdateArgs
    {
        public T Item { get; private set; }

        public ItemInsertedArgs(OzHttpSession session, Dictionary<string, string> parameters, OzHttpResp response, T item)
            : base(session, parameters, response)
        {
            Item = item;
        }
    }

    public class ItemUpdatedArgs<T> : OzAjaxUpdateArgs
    {
        /// <summary>
        /// Both versions of the item, so a handler can compare the state before and after the
        /// update.
        /// </summary>
        public T OldItem { get; private set; }
        public T NewItem { get; private set; }

        public ItemUpdatedArgs(OzHttpSession session, Dictionary<string, string> parameters, OzHttpResp response, T oldItem, T newItem)
            : base(session, parameters, response)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }

    public class OzItemArgs : EventArgs
    {
        public object Item { get; private set; }

        public OzItemArgs(object item)
        {
            Item = item;
        }
    }
}
