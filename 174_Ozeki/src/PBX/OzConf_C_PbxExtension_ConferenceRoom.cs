/*
 * Configuration for a conference room extension. It holds two settings that are stored with the
 * DataContract serializer and shown on the General tab of the extension form, MaxMembers first and
 * GreetingMessage second.
 */
using Ozeki;
using Ozeki.PBX;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    [OzA_FormHeader(DescriptionLabel = "Conference room is an extension which can be called by several extensions and connect to them.")]
    [DataContract(Name = "OzConf_C_PbxExtension_ConferenceRoom", Namespace = "Ozeki.PBX")]
    public class OzConf_C_PbxExtension_ConferenceRoom : OzConf_C_PbxExtension
    {
        private const string TabPageGeneral = "General";
        private const string GroupboxConferenceRoomSettings = "Conference room settings";

        [OzA_Form("MaxMembers", InitParameters = new object[] { 0, int.MaxValue },
        TabPage = TabPageGeneral, GroupBox = GroupboxConferenceRoomSettings, LabelPosition = OzA.LabelPosition.Before,
        Label = "Max. members", Popup = "Maximum number of members who can join the conference room.", Order = 10)]
        [DataMember]
        public int MaxMembers { get; set; }

        /// <summary>
        /// Spoken when a caller enters. OzConferenceRoomHandler adds a full stop if one is missing,
        /// then appends the participant count.
        /// </summary>
        [OzA_Form("GreetingMessage", Type = typeof(OzGPC_TextArea),
        TabPage = TabPageGeneral, GroupBox = GroupboxConferenceRoomSettings, LabelPosition = OzA.LabelPosition.Above,
        Label = "Greeting message", Popup = "The message that will be played when entering the conference room.", Order = 20)]
        [DataMember]
        public string GreetingMessage { get; set; }


        /// <summary>
        /// Defaults for a new room: five members, and a greeting that the handler extends with the
        /// current participant count.
        /// </summary>
        public OzConf_C_PbxExtension_ConferenceRoom()
        {
            this.MaxMembers = 5;
            this.GreetingMessage = "Welcome to the conference room.";
        }
    }
}
