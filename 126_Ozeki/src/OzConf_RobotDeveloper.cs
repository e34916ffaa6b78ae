/*
 * Holds the robot developer app's settings: whether the control script starts on its own, a start
 * delay in seconds, and a flag that makes the app act as on its first launch. The attributes
 * define how each property is serialized and laid out on the General and Advanced tabs of the
 * settings form.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Configuration for the robot controller app.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_RobotController", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Robot controller config")]
    [OzA_Icon("OzPortConfig_icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "This is the configuration of the robot controller app.")]
    public class OzConf_RobotDeveloper : OzConf
    {
        /// <summary>
        /// Icon of a OzConf_RobotDeveloper
        /// </summary>
        public const string TypeIcon_Big = "OzPortConfig_icon.svg";

        #region Fields
        /// <summary>
        /// Autostart.
        /// </summary>
        [DataMember]
        [OzA_Form("Autostart", Label = "", TabPage = "General", GroupBox = "Start", LabelPosition = OzA.LabelPosition.Before, Description = "You may wish to run your robot control script on System startup. Enable this option if your control script is ready, and should be executed automatically when Ozeki 10 is started with the system.", After = "Start the robot script automatically")]
        public bool AutoRunScript { get; set; }

        /// <summary>
        /// Boot delay.
        /// </summary>
        [DataMember]
        [OzA_Form("AutostartDelay", InitParameters = new object[] { 0, Int32.MaxValue }, Label = "Start delay", TabPage = "General", GroupBox = "Start", Description = "You can specify a delay in seconds for the script to start.", After = "Seconds")]
	    public int StartDelay { get; set; }
        
        /// <summary>
        /// First run.
        /// </summary>
        [DataMember]
        [OzA_Form("FirstRun", Label = "FirstRun", TabPage = "Advanced", GroupBoxHidden = true, GroupBox = "Initialization", LabelPosition = OzA.LabelPosition.Before, Description = "The first time this app is launched some settings, are made to the system. For example automatic serial port discovery is enalbed.", After = "Simulate first run on next startup", Popup = "This is useful if you have connections, that start slowly, and you wish to wait for them before the operation starts.")]
        public bool FirstRun { get; set; }
        #endregion

        /// <summary>
        /// Constructs configuration of OzConf_RobotDeveloper
        /// </summary>
        public OzConf_RobotDeveloper()
            : base("Robot controller config")
        {
            // Starting with FirstRun set means a config created fresh, with nothing stored yet, is
            // treated as the first launch, which the form describes as enabling things such as
            // serial port discovery.
            FirstRun = true;
            // Autostart is off by default, so a new install never runs a script until the user
            // enables it; the delay starts at zero seconds.
            AutoRunScript = false;
            StartDelay = 0;
        }
    }
}
