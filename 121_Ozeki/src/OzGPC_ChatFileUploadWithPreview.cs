/*
 * A chat-specific file upload box. It adds the conversation scripts and styles, and its progress
 * area is a close label plus a click-or-drag hint. Uploaded files are previewed through a URL
 * scoped to one conversation. Images are shown directly. Encrypted content is passed to client
 * script, which shows a preview only if it turns out to be an image.
 */
using System.Collections.Generic;

namespace Ozeki
{
    internal class OzGPC_ChatFileUploadWithPreview : OzGPC_FileUploadWithPreview
    {
        /// <summary>
        /// Set once at construction and placed in every preview URL, so previews only fetch files
        /// from this conversation.
        /// </summary>
        private string _conversationId;

        public OzGPC_ChatFileUploadWithPreview(string fileName, string path, string conversationId) : base(fileName, path)
        {
            _conversationId = conversationId;
        }

        public OzGPC_Label LabelClose;

        protected override List<OzHtmlHead> HeadElements()
        {
            var elements = base.HeadElements();

            elements.Add(new OzHtmlHead_Script("Conversation.js"));
            elements.Add(new OzHtmlHead_Script("DecryptWorker.js"));
            elements.Add(new OzHtmlHead_CSS("ChatFileUploadWithPreview.css"));

            return elements;
        }

        protected override bool TryCreatePreviewImage(FileUploadEventArgs e, string mimeType)
        {
            var fileName = System.IO.Path.GetFileName(e.Path);
            // Built before the type checks because both branches use it. The random suffix makes
            // each preview request distinct, so the browser does not reuse an earlier cached file.
            var imgSrc = "/conversation_id=" + _conversationId + "&file=" + OzHttpUtility.UrlEncode(fileName) + CyneTraStrings.NoCacheRandomString();
            if (mimeType.StartsWith("image/"))
            {
                Image.Src = imgSrc;
                Image.Refresh();
                return true;
            }
            else if (e.IsContentEncrypted)
            {
                // An encrypted file's mime type cannot show whether it is an image, so client
                // script decides and fills the image control with this ID.
                e.Request.Response.ExecuteInCurrentResponse("ShowPreviewIfEncryptedImage('" + OzHttpUtility.JavaScriptStringEncode(e.NameOriginal) + "', '" + imgSrc+ "', '" + Image.ID + "')");
                return true;
            }

            // Returning false reports that no preview was set for this file.
            return false; 
        }
        protected override OzGPC GetFileProgressContainerContent()
        {
            // Kept in a field so that Dispose can release it.
            LabelClose = new OzGPC_Label("X");
            LabelClose.AddClass("ChatFileUploadLabelClose");

            var labelUpload = new OzGPC_Label("<b>Click or drag</b><br>to upload a file");
            labelUpload.AddClass("ChatFileUploadLabel");

            var labelContainer = new OzGPC_List();
            labelContainer.AddClass("ChatFileUploadLabelContainer");
            labelContainer.Add(LabelClose);
            labelContainer.Add(labelUpload);

            return labelContainer;
        }

        protected override bool AddFileContainerFirst()
        {
            return false;
        }

        public override void Dispose()
        {
            // The check is repeated inside the SYNC lock, so concurrent calls release the label
            // and the base only once.
            if(IsDisposed) return;
            lock(SYNC){
            if(IsDisposed) return;

            if(LabelClose!=null){
                LabelClose.Dispose();
                LabelClose = null;
            }

            base.Dispose();
            }
        }
    }
}
