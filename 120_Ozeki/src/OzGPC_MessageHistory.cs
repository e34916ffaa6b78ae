/*
 * Shows one delivery task's ID, connection, address and text above a list of its delivery events.
 * The constructor subscribes to the message's history-update event, builds the header, fills the
 * list from the message's history copy, and schedules a background reload three seconds later.
 * Each new event arrives through the event and is appended alone. Clicking the refresh image or
 * the scheduled reload clears and rebuilds the whole list. Dispose detaches both handlers under
 * the SYNC lock, so the message's event no longer references the panel.
 */
using System;

namespace Ozeki;

public class OzGPC_MessageHistory : OzGPC_List
{
    private OzMessageDeliveryTask Task;
    private OzGPC_Image refreshButton;
    private OzGPC_List taskHistory;

    public OzGPC_MessageHistory(OzMessageDeliveryTask task)
    {
        ItemDistance ="5px";

        Task= task;
        Task.Message.OnDeliveryHistoryUpdate+= Message_OnDeliveryHistoryUpdate;

        taskHistory= new OzGPC_List
        {
            ItemDistance="5px"
        };
        taskHistory.SocketLinkEnabled= true;

        addTitleLabel();
        Add(taskHistory);
        updateTaskHistory();

        // Schedules refreshHistory three seconds from now on the shared background CPU sync, so
        // the list is rebuilt from the history after the initial fill.
        OzFeatureBackground.Instance.BackgroundThreadCPUSync.Schedule("OzGPC_MessageHistory/Constructor", ()=>refreshHistory(), OzDateTime.Now.AddSeconds(3), false);
    }

    private void refreshHistory()
    {
        // The scheduled call can fire after the panel is disposed, and then it does nothing.
        if (IsDisposed) {
            return;
        }
        // Exceptions from the reload are swallowed, so a failed background rebuild does not
        // propagate out of the scheduled callback.
        try {
            reloadTaskHistory();
        }
        catch (Exception) {
        }
    }

    private void addTitleLabel()
    {
        OzGPC_List iTitle= new OzGPC_List();
        // This sets the panel's own Orientation, not that of iTitle.
        Orientation= OzListItemType.Vertical;

        OzGPC_List iTop= new OzGPC_List
        {
            Orientation= OzListItemType.Horizontal,
            ItemDistance="5px",
        };

        OzGPC_Label iMesDelvTask= new OzGPC_Label("Message delivery history")
        {
            CSS=
            {
                Text =
                {
                    FontSize = "24px"
                }
            },
            Bold= true,
        };
        iTop.Add(iMesDelvTask);

        refreshButton= new OzGPC_Image("refresh.svg");
        // Registers an OnClick script on the image, and the handler attached next rebuilds the
        // history on each click.
        refreshButton.JS.Script.InitScript(OzScriptType.OnClick);
        refreshButton.JS.OnClick+= JS_OnClick;
        refreshButton.CSS.Box.Width="28px";
        refreshButton.CSSUpdate();
        iTop.Add(refreshButton);
        iTitle.Add(iTop);

        Add(iTitle);
        Add(new OzGPC_HR("100%", "1px"));

        OzGPC_Label iID= new OzGPC_Label("Message ID: " + this.Task.ID)
        {
            Bold = true
        };
        Add(iID);

        OzGPC_Label iToConnection= new OzGPC_Label("To connection: " + this.Task.Message.ToConnection)
        {
            Bold= true
        };
        Add(iToConnection);

        OzGPC_Label iToAddress= new OzGPC_Label("To address: " + this.Task.Message.ToAddress)
        {
            Bold= true
        };
        Add(iToAddress);

        OzGPC_Label iMessage= new OzGPC_Label("Message: " + this.Task.Message.Text)
        {
            Bold= true
        };
        Add(iMessage);

        Add(new OzGPC_HR("100%", "1px"));
    }

    private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
    {
        reloadTaskHistory();
    }

    private void reloadTaskHistory()
    {
        updateTaskHistory();
        taskHistory.Refresh();
    }

    private void updateTaskHistory()
    {
        // Rebuilds from scratch: it empties the list and then adds one item per event in the
        // history copy.
        taskHistory.Clear(false);
        foreach (OzMessageDeliveryEvent iDelivEv in this.Task.Message.GetDeliveryHistoryCopy())
        {
            taskHistory.Add(iDelivEv.ToGPC());
        }
    }

    private void Message_OnDeliveryHistoryUpdate(object sender, OzEventArgs<OzMessageDeliveryEvent> e)
    {
        // Appends only the new event instead of rebuilding, then refreshes both the socket and the
        // list.
        taskHistory.Add(e.Item.ToGPC());
        taskHistory.Socket.Refresh();
        taskHistory.Refresh();
    }

    public override void Dispose()
    {
        // IsDisposed is checked before the lock and again inside it, so only the first of several
        // concurrent Dispose calls detaches the handlers.
        if (IsDisposed)
            return;

        lock (SYNC)
        {
            if (IsDisposed)
                return;

            if (Task != null)
            {
                Task.Message.OnDeliveryHistoryUpdate-= Message_OnDeliveryHistoryUpdate;
            }
            Task= null;

            refreshButton.JS.OnClick-= JS_OnClick;

            base.Dispose();
        }
    }
}
