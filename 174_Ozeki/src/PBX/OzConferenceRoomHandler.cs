/*
 * Runs one conference room for an extension, creating it when the first call arrives and tearing
 * it down when the last participant leaves. AddCall wraps each incoming call in a welcome state
 * that plays a greeting. When that state starts, the shared announcer tells current members who is
 * joining, and when it completes the call is added to the room. Leaves are announced to the
 * remaining members, and all of this runs under one lock shared by calls and room events.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;

namespace Ozeki.PBX
{
    internal class OzConferenceRoomHandler : IDisposable
    {
        private string _extensionID;
        private ConferenceRoom _conferenceRoom;
        private OzConf_C_PbxExtension_ConferenceRoom _config;
        private TextToSpeech _announcer;
        /// <summary>
        /// Welcome states whose greeting is still playing. The list keeps them referenced until
        /// OnCompleted removes them.
        /// </summary>
        private List<OzConferenceWelcomeState> _states;
        private ICallManager _callManager;

        private object _sync;
        private OzLogSource _logSource;

        /// <summary>
        /// Returns 0 while no room exists, for example before the first call or after the last
        /// member has left.
        /// </summary>
        public int ParticipantCount { get { 
            if (_conferenceRoom == null)
            {
                return 0;
            }

            return _conferenceRoom.ParticipantCount; 
        } }

        public OzConferenceRoomHandler(string extensionID, OzConf_C_PbxExtension_ConferenceRoom config, ICallManager callManager, OzLogSource logSource)
        {
            _states = new List<OzConferenceWelcomeState>();

            _extensionID = extensionID;
            _config = config;
            _callManager = callManager;
            _logSource = logSource;

            _sync = new object();
        }

        internal void AddCall(IPBXCall pbxCall)
        {
            lock (_sync)
            {
                // Any failure, such as a null GreetingMessage in createGreentingMessage, is logged
                // and swallowed, and that call is simply not added.
                try
                {
                    tryCreateConferenceRoom();
                    OzConferenceWelcomeState welcomeState = createWelcomeState(pbxCall);
                    _states.Add(welcomeState);
                    return;
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(_logSource, ex, "An error occured while adding call to conference room");
                    return;
                }
            }
        }

        /// <summary>
        /// Prefers the extension ID of the other leg in the same session. Falls back to the caller
        /// ID when no call manager was given or no other leg is found.
        /// </summary>
        public string GetMemberID(IPBXCall call)
        {
            if (_callManager == null)
            {
                return call.DialInfo.CallerID;
            }

            IBaseCall otherCall = _callManager.SessionContainer.GetOtherCall(call);
            if (otherCall == null)
            {
                return call.DialInfo.CallerID;
            }

            return otherCall.Owner.ExtensionID;
        }

        /// <summary>
        /// Double-checked creation: the unlocked test skips the lock in the common case, and the
        /// locked test stops two threads from creating two rooms. The lock is re-entrant, so calls
        /// from AddCall or WelcomeState_OnCompleted, which already hold it, do not block.
        /// </summary>
        private void tryCreateConferenceRoom()
        {
            if (_conferenceRoom != null)
            {
                return;
            }

            lock (_sync)
            {
                if (_conferenceRoom != null)
                {
                    return;
                }

                _conferenceRoom = new ConferenceRoom();
                _conferenceRoom.CallConnected += ConferenceRoom_CallConnected;
                _conferenceRoom.CallDisconnected += ConferenceRoom_CallDisconnected;
                _conferenceRoom.StartConferencing();
                
                OzLogger.Log(_logSource, LogLevel.Debug, $"Conference room created.");

                _announcer = SpeechFactory.CreateTextToSpeech();
                _conferenceRoom.ConnectSender(_announcer);
                OzLogger.Log(_logSource, LogLevel.Debug, $"Announcer added to conference room.");

                // When a default speaker device exists, it also receives the conference audio.
                Speaker speaker = Speaker.GetDefaultDevice();
                if (speaker != null)
                {
                    _conferenceRoom.ConnectReceiver(speaker);
                    MediaManaged.StartManaged(speaker, this);
                }
            }
        }

        private void ConferenceRoom_CallConnected(object sender, VoIPEventArgs<ICall> e)
        {
            IPBXCall pbxCall = e.Item as IPBXCall;
            if (pbxCall == null)
            {
                return;
            }

            string memberID = GetMemberID(pbxCall);
            OzLogger.Log(_logSource, LogLevel.Info, $"Party {memberID} joined the conference room. Members count: {_conferenceRoom.ParticipantCount}");
        }

        private void ConferenceRoom_CallDisconnected(object sender, VoIPEventArgs<ICall> e)
        {
            lock (_sync)
            {
                try
                {
                    IPBXCall pbxCall = e.Item as IPBXCall;
                    if (pbxCall == null)
                    {
                        return;
                    }

                    string memberID = GetMemberID(pbxCall);
                    int participants = _conferenceRoom.ParticipantCount;
                    OzLogger.Log(_logSource, LogLevel.Info, $"Party {memberID} left the conference room. Members count: {participants}");
                    // The last leave destroys the room. A later AddCall or welcome completion
                    // builds a new one.
                    if (participants == 0)
                    {
                        disposeConferenceRoom();
                    }
                    else
                    {
                        // Example: with three members, if extension 1002 leaves, 2 remain, and
                        // they hear "1002 left the conversation."
                        string message = memberID + " left the conversation.";
                        _announcer.AddAndStartText(message);
                        OzLogger.Log(_logSource, LogLevel.Info, $"Playing message: '{message}'");
                    }
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(_logSource, ex, $"An error occured ");
                }
            }
        }

        private OzConferenceWelcomeState createWelcomeState(IPBXCall pbxCall)
        {
            string greetingMessage = createGreentingMessage();

            OzConferenceWelcomeState state = new OzConferenceWelcomeState(_extensionID, pbxCall, greetingMessage, _logSource);
            state.OnStarted += WelcomeState_OnStarted;
            state.OnCompleted += WelcomeState_OnCompleted;

            return state;
        }

        /// <summary>
        /// Counts only members already in the room, before this caller is added. Example: a
        /// GreetingMessage of "Welcome" with two members gives "Welcome. There are 2 participants
        /// in this conference." It reads _conferenceRoom, so tryCreateConferenceRoom must run
        /// first.
        /// </summary>
        private string createGreentingMessage()
        {
            int participants = _conferenceRoom.ParticipantCount;

            string greetingMessage = _config.GreetingMessage;
            if (!greetingMessage.EndsWith("."))
            {
                greetingMessage += ".";
            }

            if (participants == 0)
            {
                greetingMessage += " You are currently the only one in this conference.";
            }
            else if (participants == 1)
            {
                greetingMessage += " There is 1 participant in this conference.";
            }
            else
            {
                greetingMessage += $" There are {participants} participants in this conference.";
            }

            return greetingMessage;
        }

        private void WelcomeState_OnStarted(object sender, EventArgs e)
        {
            OzConferenceWelcomeState state = sender as OzConferenceWelcomeState;
            if (state == null)
            {
                return;
            }

            // The join is announced inside the room while the new caller, not yet added, is still
            // hearing the greeting.
            lock (_sync)
            {
                string memberID = GetMemberID(state.Call);
                string joinedMessage = memberID + " joined the conversation.";
                OzLogger.Log(_logSource, LogLevel.Info, $"Playing message: '{joinedMessage}'");
                _announcer.AddAndStartText(joinedMessage);
            }
        }

        private void WelcomeState_OnCompleted(object sender, EventArgs e)
        {
            OzConferenceWelcomeState state = sender as OzConferenceWelcomeState;
            if(state == null)
            {
                return;
            }

            lock (_sync)
            {
                // The state is unhooked and removed from the list first, so the finished state is
                // no longer referenced by this handler.
                state.OnStarted -= WelcomeState_OnStarted;
                state.OnCompleted -= WelcomeState_OnCompleted;
                _states.Remove(state);

                // The room may have been destroyed while the greeting played, if the last member
                // left, so it is recreated before the call is added.
                tryCreateConferenceRoom();
                _conferenceRoom.AddToConference(state.Call);
            }
        }

        private void disposeConferenceRoom()
        {
            if (_conferenceRoom == null)
            {
                return;
            }

            lock (_sync)
            {
                if (_conferenceRoom == null)
                {
                    return;
                }

                // Order matters here: disposeAnnouncer calls DisconnectSender on _conferenceRoom,
                // which disposeConference then sets to null.
                disposeAnnouncer();
                disposeConference();
            }
        }

        private void disposeConference()
        {
            _conferenceRoom.StopConferencing();
            _conferenceRoom.CallConnected -= ConferenceRoom_CallConnected;
            _conferenceRoom.CallDisconnected -= ConferenceRoom_CallDisconnected;
            _conferenceRoom.Dispose();
            _conferenceRoom = null;
        }

        private void disposeAnnouncer()
        {
            if (_announcer == null)
            {
                return;
            }

            _announcer.Stop();
            _conferenceRoom.DisconnectSender(_announcer);
            _announcer.Dispose();
            _announcer = null;
        }

        public void Dispose()
        {
            disposeConferenceRoom();
        }

        /// <summary>
        /// Runs the same teardown as Dispose if the object is collected without Dispose being
        /// called.
        /// </summary>
        ~OzConferenceRoomHandler()
        {
            Dispose();
        }
    }
}
