namespace Ozeki
{
    /// <summary>
    /// The category or state of a scheduled job.
    /// </summary>
    public enum OzScheduledJobState : byte
    {
        /// <summary>Scheduled, but not yet downloading.</summary>
        [OzA_NiceTypeName("Scheduled")]
        Scheduled = 0,

        /// <summary>Successfully downloaded.</summary>
        [OzA_NiceTypeName("Downloaded")]
        Downloaded,

        /// <summary>Download failed.</summary>
        [OzA_NiceTypeName("Download failed")]
        DownloadFailed,

        /// <summary>Executing.</summary>
        [OzA_NiceTypeName("Executing")]
        Executing,

        /// <summary>Done. The report is not yet uploaded.</summary>
        [OzA_NiceTypeName("Done")]
        Done,

        /// <summary>The report (result) is uploaded.</summary>
        [OzA_NiceTypeName("Report uploaded")]
        Reported,

        /// <summary>Report upload failed.</summary>
        [OzA_NiceTypeName("Report failed")]
        ReportFailed
    }
}
