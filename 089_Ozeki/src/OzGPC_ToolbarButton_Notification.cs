/*
 * Toolbar button that shows a count as a key='count' entry in its CustomData; subclasses can
 * rename the key through CustomDataKey.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzGPC_ToolbarButton_Notification : OzGPC_ToolbarButton
    {
        protected virtual string CustomDataKey
        {
            get
            {
                return "notification";
            }
        }

        public OzGPC_ToolbarButton_Notification(string imgPath, string caption)
            : this(imgPath, caption, null)
        { }

        /// <summary>
        /// Starts at -1, so the first call with any count of zero or more is never skipped as
        /// unchanged.
        /// </summary>
        private int _previousCount = -1;
        public OzGPC_ToolbarButton_Notification(string imgPath, string caption, string hint)
            : base(imgPath, caption, hint)
        {

        }

        /// <summary>
        /// Repeating the last count returns at once, without a refresh. Otherwise any old entry is
        /// removed and, for a positive count, appended: existing data a='1' with count 3 becomes
        /// a='1' notification='3'. A count of zero or less only removes the entry.
        /// </summary>
        public void SetNotificationCount(int count, bool isRefresh = true)
        {
            if (count == _previousCount)
            {
                return;
            }
            _previousCount = count;

            RemoveNotifData();

            if (count > 0)
            {
                if (string.IsNullOrEmpty(CustomData))
                {
                    CustomData = System.String.Concat(CustomDataKey, "='", count.ToString(), "'");
                }
                else
                {
                    CustomData = System.String.Concat(CustomData, " ", CustomDataKey, "='", count.ToString(), "'");
                }
            }


            if (isRefresh)
            {
                if (this.SocketLinkEnabled == true)
                {
                    this.Socket.Refresh();
                }
                this.Refresh();
            }
        }

        private void RemoveNotifData()
        {
            if (string.IsNullOrEmpty(CustomData))
            {
                return;
            }

            // Matches the key followed by a quoted run of letters, digits or spaces, so the
            // earlier count is removed whatever its value; Trim drops the space left over at
            // either end.
            var pattern = CustomDataKey + "='[\\w\\d\\s]*'";


            CustomData = Regex.Replace(CustomData, pattern, string.Empty).Trim();
        }

        public void ClearNotification(bool isRefresh = true)
        {
            SetNotificationCount(0, isRefresh);
        }
    }
}
