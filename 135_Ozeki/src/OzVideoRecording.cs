/*
 * Describes one stored video file made by a recording job: its name, file path, comment, dates,
 * visibility flag and owning job ID. Fields marked DataMember are persisted, and the Oz attributes
 * place them in the edit form and the list. Preview passes the path to
 * OzGPC_VideoRecordingPreview, which turns a rooted path into a URL relative to the data
 * directory. Disposing the item deletes the file on disk.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Video recording")]
    [OzA_Icon("Camera_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = Desc_VideoRecording)]
    [OzA_Description("Watch your video files recorded by your recording jobs. You may also add comments to your recordings.")]
    [DataContract(Namespace = "Ozeki", Name = "OzVideoRecording")]
    public class OzVideoRecording : OzManagedItemWithName, IOzExpiringItem
    {
        private const string Desc_VideoRecording = "Video file recorded by a recording job. Here you may add a comment for your file or watch your video footage.";

        #region Properties

        /// <summary>
        /// The override only adds the validator and the form and list attributes. The value is
        /// still stored by the base class.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name", Type = typeof(OzGPC_TextBox), Description = "You may specify a unique name for this recording.", TabPage = "General", GroupBox = "Identification", CSSStyle = "width: 100%;")]
        [OzA_List("Name", Order = -1)]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [DataMember]
        public string AbsolutePath { get; set; }

        /// <summary>
        /// Not a DataMember. It is recomputed from AbsolutePath, and the form builds the preview
        /// control from it.
        /// </summary>
        [OzA_Form("Preview", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_VideoRecordingPreview), TabPage = "General", GroupBox = "Recording", CSSStyle = "max-height: 300px;")]
        public string Preview => AbsolutePath;

        [DataMember]
        [OzA_List("Comment", Type = typeof(OzGPC_LabelShortened_ToolTip), Order = 1000)]
        [OzA_Form("Comment", Label = "Comment", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_TextArea), TabPage = "General", GroupBox = "Recording", CSSStyle = "min-width: 300px; width: 100%;")]
        public string Comment { get; set; }

        /// <summary>
        /// The descending order attribute lists the newest recordings first.
        /// </summary>
        [DataMember]
        [OzA_List("Create date", Order = -1)]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime CreateDate { get; set; }

        [DataMember]
        public bool RecordingVisible { get; set; }

        [DataMember]
        public string RecordingJobID { get; set; }

        /// <summary>
        /// Looked up in the job manager on every read rather than stored. It gives null when no job
        /// ID is set.
        /// </summary>
        public OzRecordingJob RecordingJob
        {
            get
            {
                if (string.IsNullOrEmpty(RecordingJobID)) { return null; }
                return OzRecordingJobManager.Instance[RecordingJobID];
            }
        }

        [DataMember]
        public DateTime StartDate { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// New recordings are stamped with the current time and start visible.
        /// </summary>
        public OzVideoRecording()
            : base()
        {
            CreateDate = DateTime.Now;
            RecordingVisible = true;
        }
        #endregion

        #region Dispose elements

        protected override void SafeDispose()
        {
            // Removes the video file at AbsolutePath when the item is disposed, so deleting the
            // item also deletes the footage.
            ZenbeNex.DeleteFile(AbsolutePath);
        }
        #endregion
    }
}
