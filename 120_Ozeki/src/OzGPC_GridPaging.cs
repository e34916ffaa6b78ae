/*
 * Shows a position within a paged list of records and moves that position when the user pages.
 * Every layout starts at FromItem and is built into Model.Elements, the horizontal list that the
 * model renders between first/previous/next/last arrows. The layout depends on Mode: a text range,
 * a row of clickable page-number labels, or a combo box of page numbers. Arrow clicks come in
 * through OnClientActionReceived, and label or combo picks come in through pageNumberSelected.
 * Both paths change FromItem, call UpdatePaging under SYNC to rebuild the layout, and then raise
 * OnPaging. ItemsPerPage must be positive before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_GridPaging_Model), "GridPaging")]
    public class OzGPC_GridPaging : OzGPC
    {
        public enum DisplayMode : byte
        {
            [OzA_NiceTypeName("normal")]
            Normal,
            [OzA_NiceTypeName("enhanced")]
            Enhanced,
            [OzA_NiceTypeName("combo")]
            Combo
        }

        /// <summary>
        /// Chooses which layout UpdatePaging builds. Dispose also reads it to decide which handlers
        /// to detach.
        /// </summary>
        public DisplayMode Mode;

        /// <summary>
        /// Total record count, the upper bound for every range computed here.
        /// </summary>
        public int TotalNumberOfItems;
        /// <summary>
        /// Greatest number of page labels or combo options shown at once. The constructor sets it
        /// to 10.
        /// </summary>
        public int NumberOfPagingLabels { get; set; }
        public int ItemsPerPage;
        /// <summary>
        /// Zero-based index of the first record on the current page. Page i holds this index when i
        /// * ItemsPerPage &lt;= FromItem &lt; (i + 1) * ItemsPerPage.
        /// </summary>
        public int FromItem;
        /// <summary>
        /// Rounds up, so a partial last page counts as a page. For example, 25 items at 10 per page
        /// gives 3 pages.
        /// </summary>
        public int TotalNumberOfPages => (int)Math.Ceiling((double)TotalNumberOfItems / ItemsPerPage);

        /// <summary>
        /// CSS class that marks the page label currently selected.
        /// </summary>
        private const string PagingSelected = "PagingSelected";

        public OzGPC_GridPaging_Model Model => base.Model as OzGPC_GridPaging_Model;

        /// <summary>
        /// Exclusive end of the current page, clamped to the total. For example, FromItem 20 with
        /// 10 per page and 25 items gives 25, not 30.
        /// </summary>
        private int _toItem
        {
            get
            {
                int toItem = FromItem + ItemsPerPage;
                if (toItem > TotalNumberOfItems) toItem = TotalNumberOfItems;
                return toItem;
            }
        }

        /// <summary>
        /// Replaces the elements with a single text line. With FromItem 20, 10 per page and 25
        /// items, it reads "21 to 25 of 25 record sets".
        /// </summary>
        private void normalMode()
        {
            disposeItems();

            StringBuilder builder = new();
            builder.Append(FromItem + 1);
            builder.Append(" to ");
            builder.Append(_toItem);
            builder.Append(" of ");
            builder.Append(TotalNumberOfItems);
            builder.Append(" record sets");

            Model.Elements.Add(new OzGPC_HtmlRaw(builder.ToString()));
            Model.Elements.Refresh();
        }

        /// <summary>
        /// Checks whether the labels already shown cover the same page range. If they do, it only
        /// moves the selection in place and returns false, so nothing is rebuilt and no full
        /// refresh happens. It returns true when the range differs and the caller must rebuild. The
        /// range is identified by the first label's text, firstPageLabel + 1, and the last label's
        /// text, lastPageLabel.
        /// </summary>
        private bool changeCurrentValues(int firstPageLabel, int lastPageLabel, int count)
        {
            OzGPC itemone = Model.Elements[0];
            OzGPC itemlast = Model.Elements[count - 1];

            OzGPC_Label labelOne = itemone as OzGPC_Label;
            OzGPC_Label labelLast = itemlast as OzGPC_Label;

            //same paging
            if (labelOne.Text == (firstPageLabel + 1).ToString() &&
                labelLast.Text == (lastPageLabel).ToString())
            {
                // index walks Model.Elements while i walks the page numbers. Both advance
                // together, so element k shows page firstPageLabel + k.
                int index = 0;
                for (int i = firstPageLabel; i < lastPageLabel; i++)
                {
                    OzGPC_Label currentElement = (Model.Elements[index] as OzGPC_Label);
                    if (currentElement == null) { index++; continue; }

                    // This is the page that now holds FromItem. If it is already marked it is left
                    // alone. Otherwise it is marked and loses its pointer cursor and click
                    // handler, so the current page cannot be clicked.
                    if (((i * ItemsPerPage) <= FromItem) && (((i + 1) * ItemsPerPage) > FromItem))
                    {
                        //decorate to selected
                        if (currentElement.Class != null && currentElement.HasClass(PagingSelected))
                        {
                            index++;
                            continue;
                        }

                        DecoreSelectedPage(currentElement);

                        currentElement.CSS.Basic.RemoveCSS(BasicUIPropertiesEnum.Cursor);
                        currentElement.JS.OnClick -= pageNumber_OnClick;
                        currentElement.JS.Script.RemoveScript(OzScriptType.OnClick);
                        currentElement.Refresh();
                    }
                    else
                    {
                        // A page that was selected before but no longer holds FromItem loses the
                        // mark and becomes clickable again.
                        if (currentElement.Class != null && currentElement.HasClass(PagingSelected))
                        {
                            currentElement.RemoveClass(PagingSelected);

                            decorateUnSelectedPage(currentElement);
                            currentElement.Refresh();
                        }
                    }
                    index++;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Computes the half-open window [firstPageLabel, lastPageLabel) of zero-based pages to
        /// show. The window tries to centre the active page and is clamped to the real page count.
        /// For example, with 10 labels, 10 per page, FromItem 120 and 15 pages: the active page is
        /// 12 and the middle is 5, so the window is 7..17. That overshoots by 2, so it shifts to
        /// 5..15 and shows labels 6 to 15.
        /// </summary>
        private void getRange(out int firstPageLabel, out int lastPageLabel)
        {
            int numberOfPages = TotalNumberOfPages;

            int activeNumber = FromItem / ItemsPerPage;
            int middle = NumberOfPagingLabels / 2;

            if (activeNumber > middle)
            {
                firstPageLabel = activeNumber - middle;
            }
            else
            {
                firstPageLabel = 0;
            }

            int dist = (firstPageLabel + NumberOfPagingLabels);
            lastPageLabel = dist;

            if (lastPageLabel > numberOfPages)
            {
                int value = lastPageLabel - numberOfPages;

                firstPageLabel = firstPageLabel - value;
                // Fewer pages than labels would push the start below zero, so it is pinned at the
                // first page.
                if (firstPageLabel < 0)
                    firstPageLabel = 0;

                lastPageLabel = numberOfPages;
            }
        }

        /// <summary>
        /// Builds a combo box with one option per page in the window and preselects the page
        /// holding FromItem. For example, FromItem 25 at 10 per page selects "3". disposeCombo runs
        /// before disposeItems so the old combo's handler is detached before the elements are
        /// cleared.
        /// </summary>
        private bool ComboMode()
        {
            int firstPageLabel = 0, lastPageLabel = 0;

            getRange(out firstPageLabel, out lastPageLabel);

            disposeCombo();

            disposeItems();

            OzGPC_ComboBox comboBox = new OzGPC_ComboBox();

            for (int i = firstPageLabel; i < lastPageLabel; i++)
            {
                comboBox.AddOption((i + 1).ToString());

                if (((i * ItemsPerPage) <= FromItem) && (((i + 1) * ItemsPerPage) > FromItem))
                {
                    comboBox.Value = (i + 1).ToString();
                }
            }

            comboBox.OnInputValueChanged += Combo_OnInputValueChanged;
            Model.Elements.Add(comboBox);
            return true;
        }

        /// <summary>
        /// Forwards the picked option text, a 1-based page number, to the shared page-selection
        /// path.
        /// </summary>
        private void Combo_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            OzGPC_ComboBox comboBox = sender as OzGPC_ComboBox;
            if (comboBox == null) return;

            pageNumberSelected(comboBox.Value, e);
        }

        /// <summary>
        /// Tries the in-place selection update first when labels exist, and returns false if that
        /// was enough. Otherwise it detaches and disposes every old element. It then creates one
        /// label per page in the window, with the current page marked and the others clickable, and
        /// returns true so UpdatePaging refreshes the whole control.
        /// </summary>
        private bool EnhancedMode()
        {
            int firstPageLabel = 0, lastPageLabel = 0;

            getRange(out firstPageLabel, out lastPageLabel);

            int count = Model.Elements.Count;
            if (count > 0)
            {
                if (!changeCurrentValues(firstPageLabel, lastPageLabel, count)) return false;
            }

            foreach (OzGPC element in Model.Elements.ItemsCopy)
            {
                element.JS.OnClick -= pageNumber_OnClick;
                element.Dispose();
            }
            disposeItems();

            for (int i = firstPageLabel; i < lastPageLabel; i++)
            {
                OzGPC_Label element = new OzGPC_Label((i + 1).ToString());

                if (((i * ItemsPerPage) <= FromItem) && (((i + 1) * ItemsPerPage) > FromItem))
                {
                    DecoreSelectedPage(element);
                }
                else
                {
                    decorateUnSelectedPage(element);
                }

                Model.Elements.Add(element);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the layout for the current Mode. It does nothing when there are no items or
        /// fewer items than one page. The control refreshes only when the caller asks and the mode
        /// method reports a rebuild. Normal mode always reports one, and Enhanced returns false
        /// after an in-place update.
        /// </summary>
        public void UpdatePaging(bool refresh = true)
        {
            if (TotalNumberOfItems == 0) return;
            if (TotalNumberOfItems < ItemsPerPage) return;

            bool reyrefresh = true;
            lock (SYNC)
            {
                switch (Mode)
                {
                    case DisplayMode.Normal: normalMode(); break;
                    case DisplayMode.Enhanced: reyrefresh = EnhancedMode(); break;
                    case DisplayMode.Combo: reyrefresh = ComboMode(); break;
                }

                if (refresh && reyrefresh)
                    Refresh();
            }
        }

        /// <summary>
        /// Marks a label as the current page with the PagingSelected class.
        /// </summary>
        private static void DecoreSelectedPage(OzGPC_Label page)
        {
            page.AddClass(PagingSelected);
        }

        /// <summary>
        /// Makes a label clickable. It sets a pointer cursor, initialises the client onclick script
        /// and wires pageNumber_OnClick, then pushes the CSS change.
        /// </summary>
        private void decorateUnSelectedPage(OzGPC_Label page)
        {
            page.CSS.Basic.Cursor = BasicUICursor.Pointer;
            page.JS.Script.InitScript(OzScriptType.OnClick);
            page.JS.OnClick += pageNumber_OnClick;
            page.CSSUpdate();
        }

        private void pageNumber_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            OzGPC_Label label = sender as OzGPC_Label;
            if (label == null) return;

            pageNumberSelected(label.Text, e);
        }

        /// <summary>
        /// Turns a 1-based page number string into FromItem. For example, "3" at 10 per page gives
        /// 20. It then rebuilds with a refresh and raises OnPaging. The text must parse as an
        /// integer, or int.Parse throws.
        /// </summary>
        private void pageNumberSelected(string pageNumber, OzAjaxUpdateArgs e)
        {
            int number = int.Parse(pageNumber) - 1;

            FromItem = number * ItemsPerPage;
            UpdatePaging(true);
            CallOnPaging(e);
        }

        /// <summary>
        /// Handles arrow clicks sent from the client with a Direction request value of First,
        /// Previous, Next or Last. Any other value, or no change in position, leaves the control
        /// untouched and raises no event.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            string direction = null;
            if (request.RequestParamList.TryGetValue("Direction", out direction))
            {
                OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);

                bool refresh = false;
                switch (direction)
                {
                    case "First": refresh = FirstButtonOnClick(); break;
                    case "Previous": refresh = PreviousButtonOnClick(); break;
                    case "Next": refresh = NextButtonOnClick(); break;
                    case "Last": refresh = LastButtonOnClick(); break;
                }

                if (refresh)
                {
                    UpdatePaging(true);
                    CallOnPaging(args);
                }
            }
        }

        /// <summary>
        /// Goes to the first page. It returns false when already there, so no update happens.
        /// </summary>
        private bool FirstButtonOnClick()
        {
            if (FromItem == 0) return false;
            FromItem = 0;
            return true;
        }

        /// <summary>
        /// Steps back one page and clamps at zero. For example, FromItem 5 at 10 per page becomes
        /// 0.
        /// </summary>
        private bool PreviousButtonOnClick()
        {
            if (FromItem == 0) return false;

            FromItem -= ItemsPerPage;

            if (FromItem < 0) FromItem = 0;

            return true;
        }

        /// <summary>
        /// Advances only while the next page start is still below the total. With 25 items at 10
        /// per page, FromItem 10 moves to 20, but FromItem 20 stays.
        /// </summary>
        private bool NextButtonOnClick()
        {
            if ((FromItem + ItemsPerPage) < TotalNumberOfItems)
            {
                FromItem += ItemsPerPage;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the start of the last page from the size of that page. For example, 25 items at 10
        /// per page gives 3 pages; the last page holds 25 - 20 = 5 items and starts at 20. With 0
        /// items the page count is 0, so the result is -10, which the clamp below turns into 0.
        /// </summary>
        private bool LastButtonOnClick()
        {
            int currentNumberOfItems = TotalNumberOfItems - ((ItemsPerPage * (TotalNumberOfPages - 1)));
            int fromItem = TotalNumberOfItems - currentNumberOfItems;

            if (fromItem == FromItem) return false;

            FromItem = fromItem;
            if (FromItem < 0) FromItem = 0;

            return true;
        }

        public event EventHandler<PagingEventArgs> OnPaging;
        /// <summary>
        /// Raises OnPaging with the current range. Any exception from a handler is passed to the
        /// callback, which logs it at error level.
        /// </summary>
        private void CallOnPaging(OzAjaxUpdateArgs e) => OnPaging.Raise(this, EventCallOnPaging(e), exception =>
            OzLogger.Log(LogSourceGPC, LogLevel.Error, $"Could not perform event {nameof(OnPaging)} in {nameof(OzGPC_GridPaging)}. Reason:" + exception.Message)
        );

        /// <summary>
        /// Builds the event data from FromItem + 1, toItem + 1 and the total. For example, FromItem
        /// 20 at 10 per page with 25 items passes 21, 26 and 25.
        /// </summary>
        private PagingEventArgs EventCallOnPaging(OzAjaxUpdateArgs e)
        {
            int toItem = FromItem + ItemsPerPage;
            if (toItem > TotalNumberOfItems) toItem = TotalNumberOfItems;

            PagingData pagingData = new PagingData(FromItem + 1, toItem + 1, TotalNumberOfItems);

            return new PagingEventArgs(e.Session, e.RequestParameters, e.Response, pagingData);
        }

        /// <summary>
        /// Adds the GridPaging stylesheet and script to the head elements supplied by the base
        /// class.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("GridPaging.css"));
            headElements.Add(new OzHtmlHead_Script("GridPaging.js"));
            return headElements;
        }

        public OzGPC_GridPaging() : this(0, 0) { }

        /// <summary>
        /// Creates the horizontal element list, with 10px spacing and centred items, before
        /// anything else. Every mode method and the model's rendering depend on Model.Elements
        /// existing.
        /// </summary>
        public OzGPC_GridPaging(int fromitem, int totalnumberofitems)
        {
            Mode = DisplayMode.Normal;

            Model.Elements = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "10px",
            };

            Model.Elements.CSS.Box.AlignItems = BoxAlignItems.Center;
            Model.Elements.CSSUpdate();

            FromItem = fromitem;
            TotalNumberOfItems = totalnumberofitems;
            NumberOfPagingLabels = 10;

            AddClass("GridPaging");
        }

        /// <summary>
        /// Checks IsDisposed before and again after taking SYNC, so only one caller tears down. The
        /// handlers to detach depend on Mode: page labels in Enhanced, the combo handler in Combo.
        /// After that the element list is cleared, disposed and set to null.
        /// </summary>
        public override void Dispose()
        {
            if (base.IsDisposed) return;

            lock (SYNC)
            {
                if (base.IsDisposed) return;

                if (Model.Elements == null) return;

                switch (Mode)
                {
                    case DisplayMode.Enhanced:
                        {
                            List<OzGPC> items = Model.Elements.ItemsCopy;
                            if (items != null)
                            {
                                foreach (OzGPC element in items)
                                {
                                    if (element != null)
                                    {
                                        if (element.JS != null)
                                            element.JS.OnClick -= pageNumber_OnClick;

                                        element.Dispose();
                                    }
                                }
                            }
                        }
                        break;
                    case DisplayMode.Combo:
                        disposeCombo();
                        break;
                }

                Model.Elements.Clear(true);
                Model.Elements.Dispose();
                Model.Elements = null;

                base.Dispose();
            }
        }

        /// <summary>
        /// Detaches the combo handler only when the first element is a combo box, so it can run
        /// safely after a switch from another mode.
        /// </summary>
        private void disposeCombo()
        {
            if ((Model.Elements != null) && (Model.Elements.Count > 0) && (Model.Elements[0] is OzGPC_ComboBox))
            {
                (Model.Elements[0] as OzGPC_ComboBox).OnInputValueChanged -= Combo_OnInputValueChanged;
            }
        }

        /// <summary>
        /// Disposes the current elements through the list's model, then empties the list.
        /// </summary>
        private void disposeItems()
        {
            Model.Elements.Model.DisposeItems();
            Model.Elements.Clear(true);
        }
    }
}
