/*
 * Recording jobs page: a full-width flex container with an unfiltered item manager view of the
 * recording job manager. Its grid gets combo filters by short type name and by recording camera.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Recording jobs")]
    [OzA_Icon("RecordingJobs_v2_TypeIcon.svg")]
    [OzA_Description("Start recording jobs")]
    public class Page_CameraRecorder_RecordingJobs : OzGPC_Container
    {
        public Page_CameraRecorder_RecordingJobs()
        {
            CSS.Box.Width = "100%";
            CSS.Box.Display = BoxDisplay.Flex;
            CSSUpdate();
            // Passing null as the filter lists every recording job.
            var itemview = new OzGPC_ItemManagerView<OzRecordingJob>(
                OzRecordingJobManager.Instance,
                null,
                typeof(OzGPC_TypeSelector_RecordingJob));
            itemview.Grid.FilterManager.AddComboGenericFilter<string>(
                "- Type -",
                x => x.EntityDescription.NiceTypeNameShort);
            itemview.Grid.FilterManager.AddComboGenericFilter<OzC_CameraDevice>(
                null,
                x => x.RecorderDevice,
                "- Camera -");
            Content = itemview;
        }
    }
}
