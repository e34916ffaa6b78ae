/*
 * Keeps the lazily created, process-wide collection of recording jobs, built under double-checked
 * locking. It is persisted through OzAppCameraRecorder.Instance, and the unique-name constraint is
 * added before persistence is switched on.
 */
namespace Ozeki
{
    public class OzRecordingJobManager : OzItemManager<OzRecordingJob>
    {
        private static OzRecordingJobManager _instance = null;
        private static readonly object _sync = new object();

        public static OzRecordingJobManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzRecordingJobManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public OzRecordingJobManager()
        {
            AddConstraint_UniqueName();
            MakePersistent(OzAppCameraRecorder.Instance);
        }
    }
}
