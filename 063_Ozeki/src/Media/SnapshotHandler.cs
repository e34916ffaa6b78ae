namespace Ozeki.Media
{
    /// <summary>This handler can take and save snapshot pictures from video streams.</summary>
    public class SnapshotHandler : SnapshotHandlerBase
    {
        /// <summary>
        /// Creates a snapshot object from the received VideoData.
        /// </summary>
        /// <param name="data">The received video data used for snapshot creation.</param>
        /// <returns>The created snapshot object.</returns>
        protected override SnapshotBase CreateSnapshot(VideoData data)
        {
            // Each call wraps the given frame in a new Snapshot; the base class decides when it is
            // called.
            return new Snapshot(data);
        }
    }
}
