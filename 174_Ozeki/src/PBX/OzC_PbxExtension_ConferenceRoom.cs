/*
 * Runs a PBX conference room that accepts incoming calls, admits them up to a configured member
 * limit, and relays text messages among the parties connected to it. Initialization creates the
 * lock, the call manager reference, the local list of conference call legs and the room handler,
 * so until then these fields are null and the methods guard against that. OnCalled subscribes to
 * each admitted call's state changes, records the leg in the local list and hands it to the room
 * handler; when the call ends, the state handler unsubscribes and drops the leg. Message relay
 * reads that list, resolves each leg to the extension on its other side and forwards to those
 * extensions except the sender.
 */
using System; using System.Collections.Generic; using System.Runtime.Serialization; using Ozeki; using Ozeki.VoIP; using Ozeki.OzML;

namespace Ozeki.PBX
{
/// <summary>
    /// Represents a conference room service in the PBX that allows multiple participants to connect in a conference call.
    /// </summary>
    [DataContract(Name = "OzC_PbxExtension_ConferenceRoom", Namespace = "Ozeki.PBX")]
    [OzA_NiceTypeName("Conference")]
    [OzA_Icon("oz-conference-call-extension.svg")]
    [OzA_Description("A conference room can be called by several phones. Multiple people can talk with each other using this service.", DescriptionTitle="PBX Services", Order=-1000)]
    [OzA_FormHeader(DescriptionLabel="Please specify the general settings of the conference room.")]
    public class OzC_PbxExtension_ConferenceRoom : OzC_PbxExtension_Service, IExtension
    {
        #region Instance data

        private List<IPBXCall> _conferenceCalls = null!;
        private OzConferenceRoomHandler _callHandler = null!;
        private ICallManager _callManager = null!;
        private object _sync = null!;

        #endregion Instance data

        #region DataMembers

        /// <summary>
        /// Overridden only to attach the form and validator attributes; the value is still stored
        /// and read by the base class.
        /// </summary>
        [DataMember]
        [OzA_Form("ExtensionPhoneNumber", Label = "Phone number", Description = "Please specify these general settings of the conference room.", TabPage="General", GroupBox="Conference room settings")]
        [OzA_Validator(typeof(OzValidator_ExtensionNameOrPhoneNumber))]
        public override string ExtensionID
        {
            get { return base.ExtensionID; }
            set { base.ExtensionID = value;}
        }

        #endregion DataMembers

        #region Constructors

        public OzC_PbxExtension_ConferenceRoom()
        {
        }

        public OzC_PbxExtension_ConferenceRoom(string phoneNumber) : base(phoneNumber)
        {
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// Supplies the room-specific config type; Conf_C_PbxExtension_ConferenceRoom reads Config
        /// back with an as cast, so any other type there reads as null.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_PbxExtension_ConferenceRoom();
        }

        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            _sync = new object();
            _callManager = OzPbxCallManager.Instance;
            _conferenceCalls = new List<IPBXCall>();
            // The handler receives ExtensionID and the room config as they stand at
            // initialization; ActiveParticipants and OnCalled both depend on it existing.
            _callHandler = new OzConferenceRoomHandler(ExtensionID, Conf_C_PbxExtension_ConferenceRoom, _callManager, LogSource);
        }

        #endregion Overrides

        #region Properties

        /// <summary>
        /// Provides convenient access to the <see cref="OzConf_C_PbxExtension_ConferenceRoom"/> object
        /// which contains configuration parameters for the conference room service.
        /// </summary>
        public OzConf_C_PbxExtension_ConferenceRoom Conf_C_PbxExtension_ConferenceRoom => Config as OzConf_C_PbxExtension_ConferenceRoom;

        /// <summary>
        /// Returns this object, which itself implements IExtension through OnCalled, instead of a
        /// separate extension object.
        /// </summary>
        protected override IExtensionBase CreateExtension()
        {
            return this;
        }

        /// <summary>
        /// The number of participants currently in the conference room.
        /// </summary>
        public int ActiveParticipants
        {
            get
            {
                // Before initialization no handler exists, so the count reads as zero; afterwards
                // the count comes from the handler, not from the local call list.
                if (_callHandler is null)
                    return 0;
                return _callHandler.ParticipantCount;
            }
        }

        #endregion Properties

        #region Event handlers

        public override void OnMessageReceived(VoIP.Message message)
        {
            // Forwards the message to each participant except one whose ExtensionID equals the
            // message source, so the sender does not get its own message back. Example: with 1001,
            // 1002 and 1003 in the room, a message from 1002 reaches 1001 and 1003.
            lock (_sync)
            {
                foreach (var participant in getParticipants())
                {
                    if (participant.ExtensionID == message.Source.ExtensionID) continue;
                    participant.OnMessageReceived(message);
                }
            }
        }

        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
            lock (_sync)
            {
                // The config is null when Config is not the room config type; the call is then
                // left untouched, neither admitted nor hung up.
                if (this.Conf_C_PbxExtension_ConferenceRoom is null)
                    return;

                // A MaxMembers of zero or less means no limit. Otherwise, with MaxMembers 5 and 5
                // active participants, 5 <= 5 holds and the sixth caller is hung up.
                if (Conf_C_PbxExtension_ConferenceRoom.MaxMembers > 0 && Conf_C_PbxExtension_ConferenceRoom.MaxMembers <= ActiveParticipants)
                {
                    OzLogger.Log(LogSource, LogLevel.Info, $"Max member limit {Conf_C_PbxExtension_ConferenceRoom.MaxMembers} reached, hanging up call.");
                    call.HangUp();
                    return;
                }

                // Subscribing at admission lets the end of the call remove the leg again;
                // addParticipant ignores a call already in the list.
                call.CallStateChanged += Call_CallStateChanged;
                addParticipant(call);
                _callHandler.AddCall(call);
            }
        }

        #endregion Event handlers

        #region Methods

        private void Call_CallStateChanged(object? sender, CallStateChangedArgs e)
        {
            if (sender is not IPBXCall call)
                return;

            // Only ended states matter here; every other state change is ignored.
            if (e.State.IsCallEnded())
            {
                EndCall(call);
                return;
            }
        }

        private void EndCall(IPBXCall? call)
        {
            if (call is null)
                return;

            call.CallStateChanged -= Call_CallStateChanged;
            removeParticipant(call);
        }

        private void addParticipant(IPBXCall call)
        {
            if (this._conferenceCalls is null)
                return;

            // List changes lock the list itself rather than _sync, because the state-change path
            // that removes legs runs without holding _sync.
            lock (_conferenceCalls)
            {
                if (this._conferenceCalls.Contains(call))
                    return;
                _conferenceCalls.Add(call);
            }
        }

        private void removeParticipant(IPBXCall call)
        {
            if (this._conferenceCalls is null)
                return;

            lock (_conferenceCalls)
            {
                if (!this._conferenceCalls.Contains(call))
                    return;
                _conferenceCalls.Remove(call);
            }
        }

        /// <summary>
        /// Builds a copy of the owners of the far side of each leg; legs with no other call, or
        /// whose lookup throws, are skipped, so the result can be shorter than the call list. The
        /// copy lets the caller iterate after the list lock is released.
        /// </summary>
        private List<IExtensionBase> getParticipants()
        {
            var ret = new List<IExtensionBase>();
            if (_conferenceCalls is null || _callManager is null)
                return ret;

            lock (_conferenceCalls)
            {
                foreach (var call in _conferenceCalls)
                {
                    try
                    {
                        var otherCall = _callManager.SessionContainer.GetOtherCall(call);
                        if (otherCall is null)
                            continue;
                        ret.Add(otherCall.Owner);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                return ret;
            }
        }

        #endregion Methods
    }
}
