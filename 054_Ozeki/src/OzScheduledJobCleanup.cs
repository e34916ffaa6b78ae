/*
 * Configuration record, stored under the fixed ID Scheduled job cleanup, that sets how long
 * scheduled jobs from the HTTP API stay in the system. It keeps two serialized minute counts, one
 * for successfully completed jobs and one for failed jobs. Each is shown as a number picker on the
 * General tab and checked by OzValidator_IntInRange against an inclusive range. That range's upper
 * bound, 24 * 60 * 60, works out to 86400 minutes.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Configuration of the cleanup timer for scheduled jobs
    /// </summary>
    [OzA_NiceTypeName("Scheduled job cleanup")]
    [OzA_Icon("OzTimerTypeIcon.png")]
    [OzA_FormHeader(DescriptionLabel = "Cleanup parameters for scheduled jobs submitted through the HTTP API.")]
    [OzA_Description("This is the configuration for the scheduled job cleanup")]
    [DataContract(Name = "OzScheduledJobCleanup", Namespace = "Ozeki")]
    public class OzScheduledJobCleanup : OzConf
    {
        #region Variables

        /// <summary>
        /// The name of the configuration
        /// </summary>
        public const string ConfigID = "Scheduled job cleanup";

        #endregion

        #region Properties

        /// <summary>
        /// Specifies after how many minutes successfully completed jobs will be deleted.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_IntInRange), Parameters = new object[] { 1, 24 * 60 * 60 })]
        [DataMember]
        [OzA_Form("StandardCleanupMinutes", Order = 20, TabPage = "General", GroupBox = "Standard cleanup", After = "minutes", Label = "Cleanup after", Description = "Scheduled jobs will be removed from the system after successfull completion." +
                                            "Please specify after how many minutes should this cleanup happen.",
            Type = typeof(OzGPC_NumberPickerInt))]
        public int StandardCleanupMinutes { get; set; }

        /// <summary>
        /// Specifies after how many minutes failed jobs will be deleted.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_IntInRange), Parameters = new object[] { 2, 24 * 60 * 60 })]
        [OzA_Form("FailedCleanupMinutes", Order = 20, TabPage = "General", GroupBox = "Failed job cleanup", After = "minutes", Label = "Cleanup after", Description = "Failed jobs will be removed from the system after they expire.",
            Type = typeof(OzGPC_NumberPickerInt))]
        public int FailedCleanupMinutes { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// OzScheduledJobCleanup constructor
        /// </summary>
        public OzScheduledJobCleanup()
            : base(ConfigID)
        {
            // The default of 60 minutes, one hour, lies inside the validator's range of 1 to
            // 86400.
            StandardCleanupMinutes = 60;
            // The default of 2880 minutes, 48 hours, keeps failed jobs much longer than completed
            // ones. The validator for this field requires at least 2.
            FailedCleanupMinutes = 2880;
        }
        #endregion
    }
}
