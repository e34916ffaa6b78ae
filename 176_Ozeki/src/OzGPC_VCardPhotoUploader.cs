/*
 * Attachment upload control for vCard photos: each added file replaces the existing attachments by
 * clearing them first, while loading (isLoad true) adds without clearing.
 */
namespace Ozeki
{
    internal class OzGPC_VCardPhotoUploader : OzGPC_AttachmentUpload
    {
        public OzGPC_VCardPhotoUploader() : base()
        { }


        public override void AddAttachment(string abspath, bool isLoad = false)
        {
            if (isLoad)
            {
                base.AddAttachment(abspath, isLoad);
                return;
            }

            ClearAttachments(true);
            base.AddAttachment(abspath, isLoad);
        }
    }

}
