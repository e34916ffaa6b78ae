/*
 * Records during the minutes that match checkbox lists for minute, hour, day of month, month and
 * day of week. On add or load it checks at once and registers a background entry that calls
 * ScheduleRecording on a one-minute interval. Each check starts recording when the current time
 * matches and the job is idle, and stops it when the time no longer matches. Updates stop and
 * check again, a camera returning to streaming triggers a check, and deletion and disposal
 * unschedule the entry.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Periodic recording job", ShortName = "Periodic")]
    [OzA_Icon("PeriodicRecording_TypeIcon.svg")]
    [DataContract(Name = "OzRecordingJob_Periodic", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = Desc_PeriodicRecording)]
    [OzA_Description(Desc_PeriodicRecording)]
    public class OzRecordingJob_Periodic : OzRecordingJob
    {
        private const string Desc_PeriodicRecording = @"Using Periodic recording job allows you the record footage from your camera for a specified period
            e.g.: Every Thursday from 13:00 to 17:30.";

        private OzHeartBeatEntry _recordEntry;
        /// <summary>
        /// Static, so checks of all periodic jobs serialize. The per-job _scheduling flag stops a
        /// nested call on the same thread, which the reentrant lock would let through, from
        /// starting a second check.
        /// </summary>
        private static readonly object _sync = new object();
        private bool _scheduling;

        [DataMember]
        [OzA_Form("Minutes", Type = typeof(OzGPC_CheckBoxList_Minutes), InitParameters = new object[] { true }, GroupBox = "Minutes",
            TabPage = "General", Description = "Record footage in the following minute(s).", GroupBoxHidden = true, Order = 1)]
        public OzStringList Minutes { get; set; }

        [DataMember]
        [OzA_Form("Hours", Type = typeof(OzGPC_CheckBoxList_Hours), InitParameters = new object[] { true }, GroupBox = "Hours",
            TabPage = "General", Description = "Record footage in the following hour(s).", GroupBoxHidden = true, Order = 1)]
        public OzStringList Hours { get; set; }

        [DataMember]
        [OzA_Form("DayOfMonth", Label = "Day of month", Type = typeof(OzGPC_CheckBoxList_DayOfMonth), InitParameters = new object[] { true }, GroupBox = "Day of month",
            TabPage = "General", Description = "Record footage in the following day(s) of the month.", GroupBoxHidden = true, Order = 1)]
        public OzStringList DayOfMonth { get; set; }

        [DataMember]
        [OzA_Form("Month", Type = typeof(OzGPC_CheckBoxList_Months), GroupBox = "Month",
            TabPage = "General", Description = "Record footage in the following month(s).", GroupBoxHidden = true, Order = 1)]
        public OzStringList Month { get; set; }

        [DataMember]
        [OzA_Form("DayOfWeek", Label = "Day of week", Type = typeof(OzGPC_CheckBoxList_DayOfWeek), GroupBox = "Day of week",
            TabPage = "General", Description = "Record footage in the following day(s) of the week.", GroupBoxHidden = true, Order = 1)]
        public OzStringList DayOfWeek { get; set; }

        public override string RecordingType
        {
            get
            {
                return "Periodic recording";
            }
        }

        protected override void CaseOfAddedOrLoaded()
        {
            ScheduleRecording();
            // Kept so CaseOfDeleted and SafeDispose can unschedule it.
            _recordEntry = OzFeatureBackground.Instance.BackgroundThreadCPUSync
                .Schedule(nameof(OzRecordingJob_Periodic) + "/" + nameof(CaseOfAddedOrLoaded), 
                ScheduleRecording, TimeSpan.FromMinutes(1), false);
        }

        protected override void CaseOfUpdated()
        {
            // Stops unconditionally; ScheduleRecording then restarts at once if the current minute
            // still matches and the job is enabled.
            StopRecording();
            ScheduleRecording();
        }

        protected override void CaseOfDeleted()
        {
            DisposeRecordEntry();
            base.CaseOfDeleted();
        }

        protected override void Camera_OnCameraDeviceStateChanged(object sender, OzEventArgs<Ozeki.Camera.CameraState> e)
        {
            if (e.Item == Ozeki.Camera.CameraState.streaming)
            {
                ScheduleRecording();
                return;
            }

            base.Camera_OnCameraDeviceStateChanged(sender, e);
        }

        private void ScheduleRecording()
        {
            // A disabled job returns here without stopping, so disabling depends on CaseOfUpdated
            // having already stopped it.
            if (!Enabled || _scheduling)
            {
                return;
            }

            lock (_sync)
            {
                if (_scheduling)
                {
                    return;
                }

                _scheduling = true;
                bool should = ShouldRecord();

                // Only a change of state acts, so the minute timer never restarts a recording that
                // is already running.
                if (should && !IsRecording)
                {
                    Log(LogLevel.Info, "Recording period started.");
                    StartRecording();
                }
                else if (!should && IsRecording)
                {
                    Log(LogLevel.Info, "Recording period ended.");
                    StopRecording();
                }

                _scheduling = false;
            }
        }

        private bool ShouldRecord()
        {
            // Each list is compared as strings against parts of the local time, and an empty list
            // matches any value. Example: Hours {"13"} and DayOfWeek {"Thursday"} with the other
            // lists empty match every minute from 13:00 to 13:59 on Thursdays. Day of week uses
            // its enum name and the rest use plain numbers, so "05" never matches minute 5.
            var now = DateTime.Now;
            var minute = now.Minute;
            var hour = now.Hour;
            var dayOfMonth = now.Day;
            var month = now.Month;
            var dayOfWeek = now.DayOfWeek;

            var dayOfWeekOk = DayOfWeek.Count > 0 ? DayOfWeek.Exists(x => x == dayOfWeek.ToString()) : true;
            var monthOk = Month.Count > 0 ? Month.Exists(x => x == month.ToString()) : true;
            var dayOfMonthOk = DayOfMonth.Count > 0 ? DayOfMonth.Exists(x => x == dayOfMonth.ToString()) : true;
            var hourOk = Hours.Count > 0 ? Hours.Exists(x => x == hour.ToString()) : true;
            var minuteOk = Minutes.Count > 0 ? Minutes.Exists(x => x == minute.ToString()) : true;

            return dayOfWeekOk && monthOk && dayOfMonthOk && hourOk && minuteOk;
        }

        private void DisposeRecordEntry()
        {
            // Clearing the field makes a second call, from SafeDispose after CaseOfDeleted, do
            // nothing.
            if (_recordEntry != null)
            {
                OzFeatureBackground.Instance.BackgroundThreadCPUSync.Unschedule(_recordEntry);
                _recordEntry = null;
            }
        }

        protected override void SafeDispose()
        {
            DisposeRecordEntry();
            base.SafeDispose();
        }
    }
}
