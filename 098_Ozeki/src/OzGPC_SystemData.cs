/*
 * Two-label block: a fixed property label followed by an info label that callers fill through
 * SetInfo. Both SetInfo overloads return early when the text has not changed. Otherwise they set
 * the text and refresh the info label unless refresh is false. Dispose releases both labels before
 * the base list.
 */
namespace Ozeki
{
    public class OzGPC_SystemData : OzGPC_List
    {
        public OzGPC_Label SystemProperty;
        public OzGPC_Label SystemInfo;

        public OzGPC_SystemData(string propertyName)
            : base()
        {
            SystemProperty = new OzGPC_Label(propertyName);
            SystemProperty.Class = "SystemProp";

            SystemInfo = new OzGPC_Label();
            SystemInfo.Class = "SystemInfo";

            Add(SystemProperty);
            Add(SystemInfo);

            return;
        }

        public void SetInfo(string info, bool refresh = true)
        {
            // An equal text skips the refresh, so repeated calls with the same value send nothing.
            if (SystemInfo.Text == info)
            {
                return;
            }

            SystemInfo.Text = info;

            // With refresh false, only the stored text changes.
            if (refresh == false)
            {
                return;
            }

            SystemInfo.Refresh();

            return;
        }

        public void SetInfo(string info, string margintop, bool refresh = true)
        {
            // This return also skips the margin, so a new margintop together with the same text is
            // ignored.
            if (SystemInfo.Text == info)
            {
                return;
            }

            SystemInfo.Text = info;

            SystemInfo.CSS.Box.MarginTop = margintop;

            if (refresh == false)
            {
                // Without a full refresh, the new margin is still applied through CSSUpdate.
                SystemInfo.CSSUpdate();

                return;
            }

            SystemInfo.Refresh();

            return;
        }

        public bool IsInfoNotEmpty()
        {
            // True only when the info label holds text that is not empty.
            return string.IsNullOrEmpty(SystemInfo.Text) ? false : true;
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed == true)
                { return; }

                if (SystemProperty != null)
                {
                    SystemProperty.Dispose();
                    SystemProperty = null;
                }

                if (SystemInfo != null)
                {
                    SystemInfo.Dispose();
                    SystemInfo = null;
                }

                base.Dispose();
            }
        }
    }
}
