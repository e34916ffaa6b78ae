/*
 * A continuous job that records all the time but marks stored slices visible only around events. A
 * camera message that matches MessageEventText, or any message when that text is empty, records
 * the event time and marks stored slices that may reach into RecordBefore as visible. Slices
 * stored afterwards are visible when they start no later than RecordAfter past the last event.
 * Starting and stopping are inherited from OzRecordingJob_Continuous.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Event driven recording job", ShortName = "Event driven")]
    [OzA_Icon("EventDrivenRecording_TypeIcon.svg")]
    [DataContract(Name = "OzRecordingJob_EventDriven", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = Desc_EventDrivenRecording)]
    [OzA_Description(Desc_EventDrivenRecording)]
    public class OzRecordingJob_EventDriven : OzRecordingJob_Continuous
    {
        private const string Desc_EventDrivenRecording = @"Event driven recording job allows you to store camera footage from a specified timespan 
            before receiving an event up till another specified timespan after the event.";

        /// <summary>
        /// Stays at DateTime.MinValue until the first event, so before any event every new slice is
        /// stored hidden.
        /// </summary>
        private DateTime _lastEvent = default(DateTime);

        [DataMember]
        [OzA_Form("MessageEventText", Label = "Message text", Type = typeof(OzGPC_TextBox), GroupBox = "Message",
            TabPage = "General", Description = "Please provide a message to start recording.", Popup = "When the attached camera receives this message, footage will be recorded before and after the event based on the provided timespans. Empty text means recording will start to any message.", Order = 1)]
        public string MessageEventText { get; set; }

        [DataMember]
        [OzA_Form("RecordBefore", Label = "Record before event", Type = typeof(OzGPC_TimeSpanPicker), GroupBox = "Event",
            TabPage = "General", Order = 1, CSSLabel = "width: 140px; text-align:left;",
            Description = "Please provide the length of the recording before the event.")]
        public TimeSpan RecordBefore { get; set; }

        [DataMember]
        [OzA_Form("RecordAfter", Label = "Record after event", Type = typeof(OzGPC_TimeSpanPicker), GroupBox = "Event",
            TabPage = "General", Order = 1, CSSLabel = "width: 140px; text-align:left;", 
            Description = "Please provide the length of the recording after the event.")]
        public TimeSpan RecordAfter { get; set; }

        /// <summary>
        /// Redeclared with new to carry its own DataMember; reads and writes go straight to the
        /// base property.
        /// </summary>
        [DataMember]
        public new TimeSpan MaxFileSize
        {
            get
            {
                return base.MaxFileSize;
            }
            set
            {
                base.MaxFileSize = value;
            }
        }

        public OzRecordingJob_EventDriven()
        {
            MaxFileSize = TimeSpan.FromMinutes(10);
        }

        public override string RecordingType
        {
            get
            {
                return "Event driven recording";
            }
        }

        protected override void Camera_OnMessageReceived(object sender, OzEventArgs<string> e)
        {
            // Disabled jobs ignore messages. Matching trims both sides and ignores case, so "
            // Start " matches "start".
            if (!Enabled)
            {
                return;
            }

            if (string.IsNullOrEmpty(MessageEventText))
            {
                EventOccurred();
                return;
            }

            if (e.Item.ToLowerInvariant().Trim() == MessageEventText.ToLowerInvariant().Trim())
            {
                EventOccurred();
            }
        }

        /// <summary>
        /// Marks stored recordings of this job visible if they can reach into the RecordBefore
        /// window, as a slice lasts at most MaxFileSize. Example: with RecordBefore 2 min, MaxFileSize
        /// 10 min and an event at 10:05, a file started at 9:54 gives 10:06 ≥ 10:05 and is shown.
        /// </summary>
        private void EventOccurred()
        {
            _lastEvent = DateTime.Now;
            Log(LogLevel.Info, "Recording event occured at " + _lastEvent.ToString());

            var relatedRecordings = OzVideoRecordingManager.Instance
                .Select()
                .Where(x => x.RecordingJobID == ID && (x.StartDate.Add(RecordBefore).Add(MaxFileSize)) >= _lastEvent)
                .Query();

            if (relatedRecordings.Count == 0)
            {
                return;
            }

            foreach (var recording in relatedRecordings)
            {
                recording.RecordingVisible = true;
            }

            // Saves all changed entries in one update call; the empty check above skips the call
            // when nothing matched.
            OzVideoRecordingManager.Instance.UpdateItem(relatedRecordings);
        }

        protected override OzVideoRecording CreateRecordingItem(OzRecordingTask task)
        {
            var recording = base.CreateRecordingItem(task);

            // Example: a last event at 10:05 with RecordAfter 3 min gives 10:08, so a slice
            // started at 10:07 is visible and one started at 10:09 is hidden. The test uses the
            // task's start time, not when the file completes.
            if (recording.StartDate <= _lastEvent.Add(RecordAfter))
            {
                recording.RecordingVisible = true;
            }
            else
            {
                recording.RecordingVisible = false;
            }

            return recording;
        }
    }
}
