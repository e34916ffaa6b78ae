/*
 * Builds the standard folder entries for a connection's message queues: an inbox folder over the
 * accepted, failed and postponed incoming queues, an outbox folder over the four outgoing queues,
 * and a deleted folder. Each entry pairs an icon-and-name button with a message queue panel. When
 * a folder has several queues, the panel receives all of them with matching labels. The power
 * depends on the messaging power, and without a queue manager it returns no folders.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Standard folder list", ShortName = "Folders")]
  [OzA_Icon("FoldersInbox.svg")]
  [DataContract(Name = "OzPowerFolderList", Namespace = "Ozeki")]
  public class OzPowerFolderList : OzPowerOfC
  {
    public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r) => this.GetControlTableItems_FolderList();

    protected List<OzControlTableItem> GetControlTableItems_FolderList()
    {
      List<OzControlTableItem> ozControlTableItemList = new List<OzControlTableItem>();
      // Without a queue manager there are no queues to show, so an empty list is returned instead
      // of entries with null queues.
      if (this.C.Msg.Qm == null)
        return ozControlTableItemList;
      ozControlTableItemList.Add(this.AddFolder("classic_folder_inbox.gif", new string[3]
      {
        "Accepted",
        "Accept failed",
        "Accept postponed"
      }, new OzQueue[3]
      {
        this.C.Msg.Qm.In,
        this.C.Msg.Qm.In_Processing_Failed,
        this.C.Msg.Qm.In_Processing_Postponed
      }));
      ozControlTableItemList.Add(this.AddFolder("classic_folder_outbox.gif", new string[4]
      {
        "Forwarded",
        "Forward accepted",
        "Forward rejected",
        "Forward postponed"
      }, new OzQueue[4]
      {
        this.C.Msg.Qm.Out,
        this.C.Msg.Qm.Out_Submit_Accepted,
        this.C.Msg.Qm.Out_Submit_Rejected,
        this.C.Msg.Qm.Out_Submit_Postponed
      }));
      ozControlTableItemList.Add(this.AddFolder("classic_folder_deleted.gif", new string[1]
      {
        "Deleted"
      }, new OzQueue[1]{ this.C.Msg.Qm.Deleted }));
      return ozControlTableItemList;
    }

    /// <summary>
    /// label and queueList are parallel arrays, and label[0] names the whole folder. A single queue
    /// gets a single-queue panel; for example the outbox's four labels and four queues go to the
    /// multi-queue panel together.
    /// </summary>
    protected OzControlTableItem AddFolder(string icon, string[] label, OzQueue[] queueList)
    {
      OzGPC_List ozGpcList = new OzGPC_List();
      ozGpcList.Orientation = OzListItemType.Horizontal_Stretched;
      ozGpcList.ItemDistance = "5px";
      // The name label receives every queue of the folder, not just the first.
      OzGPC_QueueGroupNameLabel queueGroupNameLabel = new OzGPC_QueueGroupNameLabel(new OzGPC_Label(label[0], OzColor.Blue), queueList);
      OzGPC_Image iconImage = new OzGPC_Image(icon);
      ozGpcList.Add<OzGPC_Image>(iconImage);
      ozGpcList.Add<OzGPC_QueueGroupNameLabel>(queueGroupNameLabel);
      ozGpcList.JS.Script.InitScript(OzScriptType.OnClick, null);
      return new OzControlTableItem_C()
      {
        Section = "Folders",
        Name = label[0],
        Icon = icon,
        Label = null,
        RightPanelButton = ozGpcList,
        RightPanelContent = queueList.Length == 1 ? new OzGPC_MessageQueue(queueList[0], label[0]) : new OzGPC_MessageQueue(queueList, label)
      };
    }

    public override Type[] GetDependencies() => new Type[1]
    {
      typeof (OzPowerMessaging)
    };
  }
}
