/*
 * Records whenever the job is enabled and its camera streams. It starts on add or load, restarts
 * on every update, and starts again when the camera returns to streaming. Any other camera state
 * falls through to the base handler, which stops recording.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Continuous recording job", ShortName = "Continuous")]
    [OzA_Icon("ContinuousRecording_TypeIcon.svg")]
    [DataContract(Name = "OzRecordingJob_Continuous", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = Desc_ContinuousRecording)]
    [OzA_Description(Desc_ContinuousRecording)]
    public class OzRecordingJob_Continuous : OzRecordingJob
    {
        private const string Desc_ContinuousRecording = "Continuous recording job allows you to record your camera feed constantly when enabled.";

        public override string RecordingType
        {
            get
            {
                return "Continuous recording";
            }
        }

        protected override void Camera_OnCameraDeviceStateChanged(object sender, OzEventArgs<Ozeki.Camera.CameraState> e)
        {
            if (e.Item == Ozeki.Camera.CameraState.streaming)
            {
                if (Enabled)
                {
                    StartRecording();
                }

                return;
            }

            base.Camera_OnCameraDeviceStateChanged(sender, e);
        }

        protected override void CaseOfAddedOrLoaded()
        {
            if (Enabled)
            {
                StartRecording();
            }
        }

        protected override void CaseOfUpdated()
        {
            // Stopping first makes changed settings, such as a new camera or MaxFileSize, apply to
            // the next task; a disabled job stays stopped.
            StopRecording();
            if (Enabled)
            {
                StartRecording();
            }
        }
    }
}
