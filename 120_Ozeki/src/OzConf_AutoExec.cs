using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    ///     The class stores the configuration related to "Autoexec" which will be merged into the config file.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_AutoExec", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Autoexec config")]
	[OzA_Icon("OzServiceConfig_icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup which application should start automatically after user login.")]
    public class OzConf_AutoExec : OzConf, IOzUpdateNotification
    {
        /// <summary>
        ///     ConfigurationName
        /// </summary>
        public const string ConfigurationName = "Autoexec config";

        /// <summary>
        ///     Get the caption of the application.
        /// </summary>
        /// <returns>The name of the application we get the caption from.</returns>
        protected override string GetCaption() { return "Autostart"; }

        /// <summary>
        ///     The name of the application, that should be started at user login on logged in.
        /// </summary>
        [DataMember]
        [OzA_Form("AutoStart", Label = "Auto start", TabPage = "General", GroupBox = "Automatic start",
            Description = "Please enter the name of the app, that should be launched when a user opens it's desktop.")]
        public string AutoStartApp { get; set; }

        /// <summary>
        ///     The constructor of the class with the predefined configuration name.
        /// </summary>
        public OzConf_AutoExec() : base("Autoexec config") {}

        /// <summary>
        ///     Announces an event of giving notification that Autoexec config is updated.
        /// </summary>
        public event EventHandler<OzEventArgs<string>> OnAutoExecConfigUpdated;

        /// <summary>
        ///     The updated event handler.
        /// </summary>
        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // Only Updated events raise the event, so other update kinds do not trigger autostart
            // handlers.
            if (type == OzUpdateEventType.Updated)
                OnAutoExecConfigUpdated.Raise(this, new OzEventArgs<string>(AutoStartApp));
            // The base handler runs after the event in every case.
            return base.HandleOnUpdated(type);
        }
    }
}
