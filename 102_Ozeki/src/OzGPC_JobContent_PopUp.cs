namespace Ozeki
{
    /// <summary>
    ///     Makes a <see cref="OzGPC_List" /> where we have the <see cref="OzContent" />'s name and a popup where we have the
    ///     <see cref="OzContent" />'s preview content.
    /// </summary>
    public class OzGPC_JobContent_PopUp : OzGPC_List
    {
        /// <summary>
        /// Assumes job.ContentToDeliver is not null; without content this constructor throws.
        /// </summary>
        public OzGPC_JobContent_PopUp(OzDialerJobRequest job)
        {
            Orientation = OzListItemType.Vertical;
            Add(new OzGPC_Label(job.ContentToDeliver.Name));
            var previewpopup = getPreviewPopup(job);
            Add(new OzGPC_PopUpDesc(previewpopup));
        }

        /// <summary>
        /// The preview content object is disposed once its HTML has been taken, so only the string
        /// is kept.
        /// </summary>
        private string getPreviewPopup(OzDialerJobRequest job)
        {
            var preview = job.ContentToDeliver.GetPreviewContent();
            var result = preview.GetHTML();
            preview.Dispose();
            return result;
        }
    }
}
