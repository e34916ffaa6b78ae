/*
 * A list-row switch bound to one recording job: it starts checked to match the job's Enabled flag,
 * and each toggle writes the new state back and saves the job through OzRecordingJobManager.
 */
namespace Ozeki
{
    public class OzGPC_RecordingJobSwitch : OzGPC_SwitchButton
    {
        private OzRecordingJob _recordingJob;

        public OzGPC_RecordingJobSwitch(OzRecordingJob recordingJob)
        {
            _recordingJob = recordingJob;
            IsChecked = _recordingJob.Enabled;
        }

        protected override void CallOnInputValueChange(OzAjaxUpdateArgs e)
        {
            base.CallOnInputValueChange(e);
            if (_recordingJob == null)
            {
                return;
            }

            _recordingJob.Enabled = IsChecked;
            OzRecordingJobManager.Instance.UpdateItem(_recordingJob);
        }
    }
}
