/*
 * Helper controls plus extension methods that build forms and layouts on an OzGPC_List. Each Add_
 * method creates its control, adds it to the list, and returns it for further setup. Several of
 * them wrap a caption and a content control in a nested list. The titled variants all route
 * through Add_GPCWithTitleGPC, which picks the layout from the target list's orientation.
 * Add_LabeledGPC aligns captions using the list's ColumnWidth when one is set. Add_FormOpen and
 * Add_FormClose add separate items, so controls added between the two calls sit between them in
 * the list.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_PasswordLabel : OzGPC_Label
    {
        public OzGPC_PasswordLabel()
            : base("********")
        {
        }

        public OzGPC_PasswordLabel(string password)
            : base("********")
        {
        }
    }


    /// <summary>
    /// Label that shows text cut to a length with "..." appended, and carries the full text in a
    /// tooltip.
    /// </summary>
    public class OzGPC_LabelShortened_ToolTip : OzGPC_Label
    {
        public OzGPC_LabelShortened_ToolTip()
        {
        }

        /// <summary>
        /// Uses text.ToString() and the default cut length of 30.
        /// </summary>
        public OzGPC_LabelShortened_ToolTip(object text)
            : this(text.ToString(), 30)
        {
        }

        public OzGPC_LabelShortened_ToolTip(string text)
            : this(text, 30)
        {
        }

        /// <summary>
        /// With length 30, a 35-character text shows its first 30 characters plus "...", while the
        /// tooltip gets the whole text. A null text is treated as empty.
        /// </summary>
        public OzGPC_LabelShortened_ToolTip(string text, int length)
        {
            if (text == null)
                text = "";

            if (text.Length > length)
            {
                this.Text = text.Substring(0, length) + @"...";
            }
            else
            {
                this.Text = text;
            }

            // The tooltip receives the full, uncut text: pieces from SplitToSize joined with CRLF
            // line breaks.
            var list = CyneTraStrings.SplitToSize(text, length);

            string textstr = string.Join("\r\n", list);

            OzGPCEx_ToolTip.AddToolTip(this, textstr);
        }

        /// <summary>
        /// Items are joined with "&lt;BR&gt;", and the first item's length becomes the cut length.
        /// For example, ["ab","cd"] gives "ab&lt;BR&gt;cd" cut at 2, which displays "ab...". A null
        /// or empty list gives empty text and length 30.
        /// </summary>
        public OzGPC_LabelShortened_ToolTip(List<string> items)
            : this(items == null || items.Count == 0 ? "" : string.Join("<BR>", items.ToArray()).ToString(), items == null || items.Count == 0 ? 30 : items[0].Length)
        {
        }
    }

    public static class OzGPC_ListExtension
    {
        private static OzGPC_Label CreateLabel(string label)
        {
            return new OzGPC_Label(label);
        }

        public static OzGPC_Label Add_Label(this OzGPC_List list, string text, string width = "auto", string height = "auto", OzGPC_Label.ContentMode contentMode = OzGPC_Label.ContentMode.Normal)
        {
            OzGPC_Label label = new OzGPC_Label(text, contentMode);
            list.Add(label, width, height);

            return label;
        }

        /// <summary>
        /// minWidth and maxWidth, when given, bound the title's width.
        /// </summary>
        public static OzGPC_SectionTitle Add_Title(this OzGPC_List list, string text, string width = "auto", string height = "auto", string minWidth = null, string maxWidth = null)
        {
            OzGPC_SectionTitle sectionTitle = new OzGPC_SectionTitle(text);
            setWidthBounds(sectionTitle, minWidth, maxWidth);
            list.Add(sectionTitle, width, height);

            return sectionTitle;
        }

        public static OzGPC_SectionSubTitle Add_SubTitle(this OzGPC_List list, string text, string width = "auto", string height = "auto", string minWidth = null, string maxWidth = null)
        {
            OzGPC_SectionSubTitle sectionSubTitle = new OzGPC_SectionSubTitle(text);
            setWidthBounds(sectionSubTitle, minWidth, maxWidth);
            list.Add(sectionSubTitle, width, height);

            return sectionSubTitle;
        }

        /// <summary>
        /// Calls CSSUpdate only when at least one bound is given. A null bound leaves that CSS
        /// property untouched.
        /// </summary>
        private static void setWidthBounds(OzGPC gpc, string minWidth, string maxWidth)
        {
            if (minWidth == null && maxWidth == null)
                return;
            if (minWidth != null)
                gpc.CSS.Box.MinWidth = minWidth;
            if (maxWidth != null)
                gpc.CSS.Box.MaxWidth = maxWidth;
            gpc.CSSUpdate();
        }

        public static OzGPC Add_TitledGPC(this OzGPC_List list, string text, OzGPC gpc, string width = "auto", string height = "auto")
        {
            OzGPC_SectionTitle sectionTitle = new OzGPC_SectionTitle(text);
            return Add_GPCWithTitleGPC(list, gpc, sectionTitle, width, height);
        }

        public static OzGPC Add_SubTitledGPC(this OzGPC_List list, string text, OzGPC gpc, string width = "auto", string height = "auto")
        {
            OzGPC_SectionSubTitle sectionSubTitle = new OzGPC_SectionSubTitle(text);
            return Add_GPCWithTitleGPC(list, gpc, sectionSubTitle, width, height);
        }

        public static OzGPC Add_GPCWithHeader(this OzGPC_List list, string text, OzGPC gpc, OzHeaderType headerType = OzHeaderType.H3, string width = "auto", string height = "auto")
        {
            OzGPC_Header header = new OzGPC_Header(new OzGPC_Label(text), headerType);
            return Add_GPCWithTitleGPC(list, gpc, header, width, height);
        }

        /// <summary>
        /// Returns the content control, not the title, so callers keep working with the content. In
        /// a vertical list, the title and content are added directly, one after the other.
        /// </summary>
        public static OzGPC Add_GPCWithTitleGPC(this OzGPC_List list, OzGPC gpc, OzGPC titleGPC, string width = "auto", string height = "auto")
        {
            //determine whether to add vertically or not, adding tha container to the list
            if (list.Orientation == OzListItemType.Vertical)
            {
                list.Add(titleGPC);
                list.Add(gpc, width, height);
            }
            else//move to the next line and add the containers one under the other.
            {
                // In a non-vertical list, the title and content are wrapped in a vertical sub-list
                // 3px apart, so the title still sits above the content. The list receives that one
                // sub-list as a single item.
                OzGPC_List containerList = new OzGPC_List();
                containerList.Orientation = OzListItemType.Vertical;
                containerList.ItemDistance = "3px";
                containerList.Add(titleGPC);
                containerList.Add(gpc, width, height);
                list.Add(containerList);
            }

            return gpc;
        }

        public static OzGPC Add_LabeledGPC(this OzGPC_List list, string label, OzGPC gpc, string width = "auto", string height = "auto")
        {
            OzGPC_Label labelGPC = CreateLabel(label);
            return Add_LabeledGPC(list, labelGPC, gpc, width, height);
        }

        /// <summary>
        /// Caption and control go side by side in a horizontal sub-list. The width and height
        /// arguments size only the caption; the control is added without sizes.
        /// </summary>
        public static OzGPC Add_LabeledGPC(this OzGPC_List list, OzGPC label, OzGPC gpc, string width = "auto", string height = "auto")
        {
            OzGPC_List container = new OzGPC_List();
            container.Orientation = OzListItemType.Horizontal;

            // When the list defines ColumnWidth, the caption is forced to that width and the width
            // argument is ignored. This lines up captions across rows.
            if (string.IsNullOrEmpty(list.ColumnWidth) == false)
            {
                label.CSS.Box.Width = list.ColumnWidth;
                label.CSSUpdate();
                container.Add(label, list.ColumnWidth, height);
            }
            else
            {
                container.Add(label, width, height);
            }

            container.Add(gpc);
            list.Add(container);

            return gpc;
        }

        public static OzGPC_Button Add_Button(this OzGPC_List list, string text, string width = "auto", string height = "auto")
        {
            OzGPC_Button button = new OzGPC_Button(text);
            list.Add(button, width, height);

            return button;
        }

        public static OzGPC_Button Add_LabeledButton(this OzGPC_List list, string label, string text)
        {
            OzGPC_Button button = new OzGPC_Button(text);
            list.Add_LabeledGPC(label, button);

            return button;
        }

        public static OzGPC_Hyperlink Add_Link(this OzGPC_List list, string href, string title)
        {
            return list.Add_Link(href, new OzGPC_Label(title), OzTargetPage._self);
        }

        public static OzGPC_Hyperlink Add_Link(this OzGPC_List list, string href, OzGPC title, OzTargetPage target = OzTargetPage._self)
        {
            // Spaces in href become "+", so "a b" becomes "a+b". Insert_Link does the same.
            href = href.Replace(" ", "+");
            OzGPC_Hyperlink hyperlink = new OzGPC_Hyperlink(href, title, target);
            list.Add(hyperlink);
            return hyperlink;
        }

        /// <summary>
        /// Puts the link at index. When index is past the last item, the link is appended instead.
        /// </summary>
        public static OzGPC_Hyperlink Insert_Link(this OzGPC_List list, string href, OzGPC title, int index)
        {
            href = href.Replace(" ", "+");
            OzGPC_Hyperlink hyperlink = new OzGPC_Hyperlink(href, title, OzTargetPage._self);
            // With Count 3, index 3 appends because 2 < 3, while index 2 inserts before the
            // current third item.
            if (list.Count - 1 < index)
                list.Add(hyperlink);
            else
                list.Insert(index, hyperlink, "auto","auto");

            return hyperlink;
        }

        /// <summary>
        /// Returns the content label, not the caption, so callers can update the displayed value
        /// later.
        /// </summary>
        public static OzGPC_Label Add_LabeledLabel(this OzGPC_List list, string label, string text)
        {
            OzGPC_List container = new OzGPC_List();
            container.Orientation = OzListItemType.Horizontal;

            OzGPC_Label labelGPC = CreateLabel(label);
            OzGPC_Label contentGPC = new OzGPC_Label(text);

            container.Add(labelGPC);
            container.Add(contentGPC);
            list.Add(container);


            return contentGPC;
        }

        public static OzGPC_FormOpen Add_FormOpen(this OzGPC_List list)
        {
            OzGPC_FormOpen formOpen = new OzGPC_FormOpen();
            // The form marker takes the list's CSS class.
            formOpen.Class = list.Class;

            list.Add(formOpen);
            return formOpen;
        }

        public static void Add_FormClose(this OzGPC_List list)
        {
            OzGPC_FormClose formClose = new OzGPC_FormClose();
            list.Add(formClose);
            return;
        }
    }
}
