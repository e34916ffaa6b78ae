/*
 * Serializable configuration shared by Lego sensors: the input port and the options that decide
 * when a reading becomes a routed message. A message can be sent on every poll, when the reading
 * crosses above or below a limit, or when it changes by more than a threshold. The OzA_Form
 * attributes place each option on the "Message" tab of the settings form, and the Order values set
 * the order of the controls. The constructor turns on only the every-poll message and sets every
 * limit to zero. The sealed InitLoadedOrCreated2 sets Port to None only for a newly created
 * config, then calls InitLoadedOrCreated3 so subclasses can add their own setup.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Ext.HW;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConfigOfCLegoSensor", Namespace = "Ozeki")]
    public class OzConfigOfCLegoSensor : OzConf_CLegoDev
    {
        /// <summary>
        /// The brick input port the sensor is attached to. A newly created config starts with None,
        /// and a loaded config keeps its saved value.
        /// </summary>
        [DataMember]
        public OzLegoSensorInputPort Port
        { get; set; }

        /// <summary>
        /// Turned on by the constructor, so by default every reading produces a message.
        /// </summary>
        [DataMember]
        [OzA_Form(
            Type = typeof(OzGPC_CheckBox),
            Description = "Send message to routing table if the sensor is read.",
            Popup = "You can create a message for every reading. This might result in a lot of messages, but can be very useful, for example if you wish to save the readings in a database, or process the readings in your application.",
            Label = "",
            LabelPosition = OzA.LabelPosition.Before,
            GroupBox = "Submit message",
            TabPage = "Message",
            After = "Create message if sensor is read"
            )]

        public bool MessageOnEveryPoll
        { get; set; }

        /// <summary>
        /// Works together with AboveThreshold, which is the limit it is compared against.
        /// </summary>
        [DataMember]
        [OzA_Form(
            Type = typeof(OzGPC_CheckBox),
            Description = "Tries to route message if the value gets above the set limit.",
            Popup = "You can create a message if the reading is above the specified Limit. Note that this setting will trigger only one message immediately after the specified level is crossed. If the value goes below the specified level, then it goes above it again, another message will be sent.",
            Label = "",
            LabelPosition = OzA.LabelPosition.Before,
            GroupBox = "Submit message",
            After = "Create message if reading goes above the limit",
            Order = 50,
            TabPage = "Message"
            )]
        public bool MessageIfAbove
        { get; set; }

        /// <summary>
        /// The form control is initialised with 0 and 1024.
        /// </summary>
        [DataMember]
        [OzA_Form(
            InitParameters = new object[] { 0, 1024 },
            Popup = "Specify a number as the limit. For 10 bit analog sensors, such as analog inputs found an an Arduino this value should be between 0-1024.",
            Label = "Above limit",
            GroupBox = "Submit message",
            TabPage = "Message",
            Order = 55)]
        public double AboveThreshold
        { get; set; }

        /// <summary>
        /// Works together with BelowThreshold, which is the limit it is compared against.
        /// </summary>
        [DataMember]
        [OzA_Form(
            Type = typeof(OzGPC_CheckBox),
            Description = "Tries to route message if the value gets below the set limit.",
            Popup = "You can create a message if the reading is below the specified Limit. Note that this setting will trigger only one message immediately after the specified level is crossed. If the value goes above the specified level, then it goes below it again, another message will be sent",
            Label = "",
            LabelPosition = OzA.LabelPosition.Before,
            GroupBox = "Submit message",
            After = "Create message if reading goes below the limit",
            Order = 60,
            TabPage = "Message"
            )]
        public bool MessageIfBelow
        { get; set; }

        /// <summary>
        /// The form control is initialised with 0 and 1024, as for AboveThreshold.
        /// </summary>
        [DataMember]
        [OzA_Form(
            InitParameters = new object[] { 0, 1024 },
            Popup = "Specify a number as the limit. For 10 bit analog sensors, such as analog inputs found an an Arduino this value should be between 0-1024.",
            Label = "Below limit",
            GroupBox = "Submit message",
            TabPage = "Message",
            Order = 65)]
        public double BelowThreshold
        { get; set; }

        /// <summary>
        /// Works together with SignificantChangeThreshold, which is the size of change it tests
        /// for.
        /// </summary>
        [DataMember]
        [OzA_Form(
            Type = typeof(OzGPC_CheckBox),
            Description = "Tries to route message if value goes beyond threshold.",
            Popup = "You can create a message if the reading changes more then expected. You can set a threshold that triggers the message to be sent.",
            Label = "",
            LabelPosition = OzA.LabelPosition.Before,
            GroupBox = "Submit message",
            After = "Create message after a significant change",
            Order = 70,
            TabPage = "Message"
            )]
        public bool MessageIfSignificantChange
        { get; set; }

        /// <summary>
        /// The form control is initialised with 0 and 512. The popup describes the value as a
        /// plus-or-minus change.
        /// </summary>
        [DataMember]
        [OzA_Form(
            InitParameters = new object[] { 0, 512 },
            Popup = "Specify a number as the limit. For 10 bit analog sensors, such as analog inputs found an an Arduino this value should be between 0-512. The value us treated as +/- change.",
            Label = "Change threshold",
            GroupBox = "Submit message",
            TabPage = "Message",
            Order = 75)]
        public double SignificantChangeThreshold
        { get; set; }

        /// <summary>
        /// Sealed so that subclasses cannot skip the Port reset and must extend this step through
        /// InitLoadedOrCreated3, which runs after it.
        /// </summary>
        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                Port = OzLegoSensorInputPort.None;
            }

            InitLoadedOrCreated3(createAction);
        }

        /// <summary>
        /// Does nothing by default. Subclasses override it for their own create or load setup.
        /// </summary>
        protected virtual void InitLoadedOrCreated3(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// Defaults: message on every poll, while the above, below and significant-change messages
        /// are off with zero limits.
        /// </summary>
        public OzConfigOfCLegoSensor()
        {
            this.MessageOnEveryPoll = true;

            this.MessageIfAbove = false;
            this.AboveThreshold = 0;

            this.MessageIfBelow = false;
            this.BelowThreshold = 0;

            this.MessageIfSignificantChange = false;
            this.SignificantChangeThreshold = 0;
        }
    }
}
