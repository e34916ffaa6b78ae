/*
 * Extension methods that show a message dialog inside an OzGPC_List. The first overload picks a
 * dialog window class by type and puts the message in a label. The second keeps one dialog
 * container per list, creating it on first use and reusing it afterwards.
 */
namespace Ozeki
{
    public static class OzGPC_ListDialog
    {
        public static void ShowMessage(this OzGPC_List list, OzDialogType type, string message)
        {
            OzGPC_DialogWindow dialogWindow = null;

            // Null gets a plain window titled "Information"; the other types use their own window
            // classes.
            switch (type)
            {
                case OzDialogType.Null:
                    dialogWindow = new OzGPC_DialogWindow();
                    dialogWindow.Title = new OzGPC_Label("Information");
                    break;
                case OzDialogType.Info:
                    dialogWindow = new OzGPC_DialogWindow_Info();
                    break;
                case OzDialogType.Warning:
                    dialogWindow = new OzGPC_DialogWindow_Warning();
                    break;
                case OzDialogType.Error:
                    dialogWindow = new OzGPC_DialogWindow_Error();
                    break;
            };
            dialogWindow.Content=new OzGPC_Label(message);
            ShowMessage(list, dialogWindow);
        }

        public static void ShowMessage(this OzGPC_List list, OzGPC_DialogBase message)
        {
            if (list.DialogContainer == null)
            {
                OzGPC_Container container = new OzGPC_Container();
                // display: contents makes the container add no box of its own, so the dialog is
                // laid out as if it were appended directly.
                container.CSS.Add("display", "contents");
                container.CSSUpdate();
                container.Content = message;
                list.DialogContainer = container;
                list.AppendItem(list.DialogContainer);
            }
            else
            {
                if (list.DialogContainer.Content != null)
                {
                    // The previous dialog is disposed before it is replaced, so the container
                    // holds only one dialog at a time.
                    list.DialogContainer.Content.Dispose();
                }
                list.DialogContainer.Content = message;
                list.DialogContainer.Refresh();
            }

            var sitemaps = list.GetOwnerSitemapNodesCopy();
            if (sitemaps != null)
            {
                message.SetOwnerSitemapNodes(sitemaps);
            }

            //the dialogwindow require the owner to Append/AppendItem method for Document
            message.Show(list);
        }
    }
}
