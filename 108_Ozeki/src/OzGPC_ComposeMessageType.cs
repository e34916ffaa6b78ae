namespace Ozeki
{
    using System.Collections.Generic;
    using System.Linq;

    public class OzGPC_ComposeMessageType : OzGPC_List
    {
        public List<OzGPC_ComposeMessageAdd> ComposeMessageList;

        /// <summary>
        /// Adds the script and stylesheet that the onclick calls inside each row depend on.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            var elements = base.HeadElements();
            elements.Add(new OzHtmlHead_Script("ComposeMessageAdd.js"));
            elements.Add(new OzHtmlHead_CSS("NGCompose.css"));
            return elements;
        }

        public OzGPC_ComposeMessageType()
            : base()
        {
            ItemDistance = "0";

            // List < ConnectionList_Add > --> most of page
            ComposeMessageList = new List<OzGPC_ComposeMessageAdd>();

            // Adding SMSMessage types
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_TextMessage), false));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_MultimediaMessage)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_VoIP)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_BarcodeMessage)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_CalendarEntry)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_BusinessCard)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_WebpageLink)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_WebpageBookmark)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_IndicationMessages)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_WAP_BrowserSettings)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_WAP_OTA_SyncML_Settings)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_OMA_OTA_Settings)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_BinaryXML)));
#if DATA_AND_SILENT_SMS
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_DataMessage)));
            ComposeMessageList.Add(new OzGPC_ComposeMessageAdd(typeof(OzSMSMessage_Silent)));
#endif
            
            // Setup Gui from that list
            OzGPC[] array = ComposeMessageList.ToArray();
            AddItems(array);


            // The client-side onload receives this list's ID to find its rows.
            OnLoad = "ComposeMessageTypeOnload('" + ID + "')";
        }

        /// <summary>
        /// Each row is disposed before the list is cleared, then base.Dispose is called.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (ComposeMessageList != null)
                {
                    foreach (var item in ComposeMessageList)
                    {
                        item.Dispose();
                    }
                    ComposeMessageList.Clear();
                    ComposeMessageList = null;
                }
            }
            base.Dispose();
        }
    }
}
