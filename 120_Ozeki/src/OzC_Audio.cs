using System;

using System.Runtime.Serialization;




namespace Ozeki
{
    /// <summary>
    /// An audio connection  
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzC_AudioVideo", Namespace = "Ozeki")]
    [OzA_Icon(@"OzAudioBuzzerIcon.svg")]
    [OzA_NiceTypeName("Audio/Video")]
    [OzA_Description("Create Audio/Video connections with your speaker or microphone.")]
    public class OzC_AudioVideo : OzC_Chat
    {
    }

    /// <summary>
    /// Chat connection that also keeps an event log power.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Audio connection", ShortName = "Audio")]
    [OzA_Description("Create Audio connections with your speaker or microphone.")]
    [OzA_Icon(@"OzAudioBuzzerIcon.svg")]
    [DataContract(Name = "OzC_Audio", Namespace = "Ozeki")]
    public class OzC_Audio : OzC_Chat
    {
        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }
        /// <summary>
        /// The base powers are created first, then the event log power is added.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerEventLog));
        }
    }

    /// <summary>
    /// Event arguments notifying battery change status.
    /// </summary>
    public class OzPowerChangeArgs : EventArgs
    {
        /// <summary>
        /// True if the phone is connected to power.
        /// </summary>
        public bool Charging { get; private set; }
        /// <summary>
        /// The current battery level with unit in percentage.
        /// </summary>
        public string BatteryLevel { get; private set; }
        /// <summary>
        /// Initializes a new instance of <see cref="OzPowerChangeArgs"/>.
        /// </summary>
        /// <param name="charging">Determines whether the phone is connected to a charger.</param>
        /// <param name="level">The current battery level.</param>
        public OzPowerChangeArgs(bool charging, String level)
        {
            Charging = charging;
            BatteryLevel = level;
        }
    }

}
