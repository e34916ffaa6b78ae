/*
 * Builds a friendlier folder set than the standard list: Inbox over the incoming queue, Outbox
 * over the outgoing and postponed queues, Sent over submit-accepted, Not sent over
 * submit-rejected, and Deleted. Each entry pairs an icon-and-name button with a message queue
 * panel, and the failed and postponed incoming queues are not shown. It depends on the messaging
 * power and returns no folders when the queue manager is missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Nice folder list", ShortName = "Folders")]
  [OzA_Icon("OzIcon_postal_service/008-letters.svg")]
  [OzA_Description("Display your messages in folders, such as inbox, outbox, sent items, etc...")]
  [DataContract(Name = "OzPowerFolderListNice", Namespace = "Ozeki")]
  public class OzPowerFolderListNice : OzPowerOfC
  {
    public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r) => this.GetControlTableItems_NiceFolderList();

    protected List<OzControlTableItem> GetControlTableItems_NiceFolderList()
    {
      List<OzControlTableItem> ozControlTableItemList = new List<OzControlTableItem>();
      // Returns an empty list when the queue manager is null, because every folder below reads its
      // queues.
      if (this.C.Msg.Qm == null)
        return ozControlTableItemList;
      ozControlTableItemList.Add(this.AddFolder("classic_folder_inbox.gif", new string[1]
      {
        "Inbox"
      }, new OzQueue[1]{ this.C.Msg.Qm.In }));
      // Outbox is the only folder here with two queues, so it alone gets the multi-queue panel
      // with both labels.
      ozControlTableItemList.Add(this.AddFolder("classic_folder_outbox.gif", new string[2]
      {
        "Outbox",
        "Postponed"
      }, new OzQueue[2]
      {
        this.C.Msg.Qm.Out,
        this.C.Msg.Qm.Out_Submit_Postponed
      }));
      ozControlTableItemList.Add(this.AddFolder("classic_folder_sent.gif", new string[1]
      {
        "Sent"
      }, new OzQueue[1]{ this.C.Msg.Qm.Out_Submit_Accepted }));
      ozControlTableItemList.Add(this.AddFolder("classic_folder_notsent.gif", new string[1]
      {
        "Not sent"
      }, new OzQueue[1]{ this.C.Msg.Qm.Out_Submit_Rejected }));
      ozControlTableItemList.Add(this.AddFolder("classic_folder_deleted.gif", new string[1]
      {
        "Deleted"
      }, new OzQueue[1]{ this.C.Msg.Qm.Deleted }));
      return ozControlTableItemList;
    }

    /// <summary>
    /// labels and queueList are parallel arrays, and labels[0] is used both as the entry name and
    /// as the button text. One queue selects the single-queue panel; more select the multi-queue
    /// panel.
    /// </summary>
    protected OzControlTableItem AddFolder(
      string icon,
      string[] labels,
      OzQueue[] queueList)
    {
      OzGPC folderLabel = this.createFolderLabel_WithQueueCount(icon, labels, queueList);
      return new OzControlTableItem_C()
      {
        Section = "Folders",
        Name = labels[0],
        Icon = icon,
        Label = null,
        RightPanelButton = folderLabel,
        RightPanelContent = queueList.Length == 1 ? new OzGPC_MessageQueue(queueList[0], labels[0]) : new OzGPC_MessageQueue(queueList, labels)
      };
    }

    /// <summary>
    /// Builds the right-panel button as a stretched horizontal row: the icon first, then a name
    /// label that receives all of the folder's queues.
    /// </summary>
    private OzGPC createFolderLabel_WithQueueCount(
      string icon,
      string[] labels,
      OzQueue[] queueList)
    {
      OzGPC_List ozGpcList = new OzGPC_List();
      ozGpcList.Orientation = OzListItemType.Horizontal_Stretched;
      ozGpcList.ItemDistance = "5px";
      OzGPC_Image iconImage = new OzGPC_Image(icon);
      ozGpcList.Add<OzGPC_Image>(iconImage);
      OzGPC_QueueGroupNameLabel nameLabel = new OzGPC_QueueGroupNameLabel(new OzGPC_Label(labels[0], OzColor.Blue), queueList);
      ozGpcList.Add<OzGPC_QueueGroupNameLabel>(nameLabel);
      ozGpcList.JS.Script.InitScript(OzScriptType.OnClick, null);
      return ozGpcList;
    }

    public override Type[] GetDependencies() => new Type[1]
    {
      typeof (OzPowerMessaging)
    };
  }
}
