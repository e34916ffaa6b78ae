/*
 * Holds the configuration shared by camera connections: periodic snapshot capture and its
 * interval, a name and time overlay, image rotate/flip, and connecting on startup. Each setting
 * appears on the Advanced tab of the generated form. RotateFlip is edited through
 * OzGPC_CameraFlipRotate_Settings, which converts between the stored enum and separate flip and
 * rotate controls.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzConf_BaseCamera", Namespace = "Ozeki")]
    public class OzConf_BaseCamera : OzConf_C_Chat
    {
        [DataMember]
        [OzA_Form("PeridodicCapture",
            Label = "", LabelPosition = OzA.LabelPosition.Before,
            TabPage = "Advanced",
            GroupBox = "Snapshot",
            GroupBoxHidden = true,
            After = "<b>Enable automatic periodic capture</b>",
            Description="You may enable periodic capture, to automatically take a snapshot between a given time interval.")]
        public bool PeriodicCapture { get; set; }

        /// <summary>
        /// Counted in seconds, as the form suffix and the constructor default of 5 show.
        /// </summary>
        [DataMember]
        [OzA_Form("CaptureInterval",
            Label = "Capture interval",
            TabPage = "Advanced",
            GroupBox = "Snapshot",
            GroupBoxHidden = true,
            InitParameters = new object[] { "CaptureInterval", 1, 1, 2147483647 },
            Description= "Time period between capturing frames.",
            After= "sec")]
        public int CaptureInterval { get; set; }

        [DataMember]
        [OzA_Form("EnableOverlay",
            Label = "", LabelPosition = OzA.LabelPosition.Before,
            TabPage = "Advanced",
            GroupBox = "Overlay",
            GroupBoxHidden = true,
            After = "<b>Display camera name and time</b>",
            Description = "Check if you wish to display the device name and date/time on your camera stream.")]
        public bool EnableOverlay { get; set; }

        /// <summary>
        /// The editor control reads and writes this enum, and its TryParse folds 180 and 270 degree
        /// turns into the unrotated and 90 degree forms.
        /// </summary>
        [DataMember]
        [OzA_Form("RotateFlip",
            Label = "", LabelPosition = OzA.LabelPosition.Before,
            TabPage = "Advanced",
            GroupBox = "Flip or rotate image",
            GroupBoxHidden = true,
            Type=typeof(OzGPC_CameraFlipRotate_Settings),
            Description="You may rotate and/or flip the camera image horizontally and/or vertically.")]
        public OzRotateFlipType RotateFlip { get; set; }

        //this property is only used for display here
        [DataMember]
        [OzA_Form("ConnectOnStartup",
            Label = "", Order = 10000,
            TabPage = "Advanced", GroupBox = "System startup",
            Description = @"Most devices should be connected when your computer is restarted and the system should try to reconnect 
            to them if the connection is lost. The following checkbox is provided in case you wish to disable this behaviour.",
            After = "Enable on startup",
            GroupBoxHidden = true)]
        public override bool ConnectOnStartup { get => base.ConnectOnStartup; set => base.ConnectOnStartup = value; }

        /// <summary>
        /// Defaults for new configurations: capture off, 5 seconds, no rotation or flip, and
        /// connecting on startup. DataContractSerializer skips constructors, so loaded
        /// configurations keep their stored values.
        /// </summary>
        public OzConf_BaseCamera()
        {
            PeriodicCapture = false;
            CaptureInterval = 5; // sec

            RotateFlip = OzRotateFlipType.RotateNoneFlipNone;

            ConnectOnStartup = true;
        }
    }
}
