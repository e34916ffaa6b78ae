/*
 * Plays a WAV or MP3 file into a phone call in one of two modes. In extension-control mode it is
 * bound to the call carried by the PBX context; when there is no such call, it uses third-party
 * call control against a session found by CallId, for a chosen party. OnStarted validates
 * parameters and resolves the audio source: http URLs are downloaded asynchronously, while other
 * values are read from a rooted path or from the static content directory. It hands the stream to
 * InitPlayer, which builds the player and wires it to the call or the session. The command
 * completes through OnCompleted when the player stops, when the optional timeout elapses, or when
 * a third-party session ends, and OnCleanUp then releases whichever objects the chosen path
 * created.
 */
using Ozeki.Media;
using Ozeki.OzML;
using Ozeki.PBX;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Timers;


namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("Play")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultStandard))]
    [OzA_Description("The Play command plays an audio file (local or downloaded from URL) when an API extension call is in progress.It is also used to play sound to chosen parties of the conversation (caller, callee or all).",
        Description1000 = "It is widely used in IVR-s playing pre-recorded sounds or when a client's call is transferred and the company plays music to the client till the phone is picked up by the support staff. It can be also used to play a sound file during a conversation for example if one of the parties are low in telephone credits it could say: 'You have 1 dollar left in your phone account. Please recharge it as soon as possible!'<br>" +
            "<b>Note:</b> CallId is only considered in case of third party call controlling. Party is only considered for third party call control, but in this case it is mandatory.")]


    [OzA_Example(Title = "Simple example of extension control", Description = "Plays repeatedly hello.wav from ContentStorage&#47;Static directory in Ozeki 10 install directory.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Play Repeat=\"true\">hello.wav</Play>\r\n" +
            "</Response>")]
    [OzA_Example(Title = "Detailed example of extension control", Description = "Plays hello.wav from ContentStorage&#47;Static directory in Ozeki 10 install directory. After this 5 second passes and the phone is hanged up.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Play>hello.wav</Play>\r\n" +
            "    <Delay>5</Delay>\r\n" +
            "    <Hangup></Hangup>\r\n" +
            "</Response>")]


    [OzA_Example(Title = "Simple example of third party call control",
        Description = "Plays hello.wav from ContentStorage/Static directory in Ozeki 10 install directory to all participants of the phone call.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Play Party=\"all\">hello.wav</Play>\r\n" +
            "</Response>")]
    [OzA_Example(Title = "Detailed example of third party call control", Description = "1st it plays hello.wav from ContentStorage/Static directory in Ozeki 10 install directory to all participants of the phone call. Then says to all participants: 'The callee will be transfered to number 1001.'. Then it transfers the callee to 1001.",
        ExampleCode =
            "<?xml version=\"1.0\"?>\r\n" +
            "<Response>\r\n" +
            "    <Play Party=\"all\">hello.wav</Play>\r\n" +
            "    <Speak Party=\"all\">The callee will be transfered to number 1001.</Speak>\r\n" +
            "    <BlindTransfer TransferorParty=\"callee\" Target=\"1001\"></BlindTransfer>\r\n" +
            "</Response>")]

    class OzApi_Command_Play : OzApi_Command_Abstract
    {

        #region Fields and references

        // Set by InitPlayer on both paths. It is null if the file format was rejected.
        private AudioStreamPlayback _audioPlayer;
        // Only the extension-control path creates the connector and _sender, and it does so after
        // _audioPlayer is set. A non-null connector therefore means both of them exist.
        private MediaConnector _mediaConnector;
        private PhoneCallAudioSender _sender;
        // Created only when a player has started and Timeout is positive.
        private System.Timers.Timer _playTimer;
        // _party and _session are filled only on the third-party path in OnStarted. They stay null
        // when the context carries a call.
        private SessionParty _party;
        private ISession _session;
        private ContentProvider.IContentManager _contentManager;
        // Static, so the lock serializes player construction across every Play instance, not just
        // within one command.
        private static object _recorderLock = new object();
        private const string simpleExampleEC = "<?xml version=\"1.0\"?>\r\n" +
                                             "<Response>\r\n" +
                                             "    <Play Repeat=\"true\">hello.wav</Play>\r\n" +
                                             "</Response>";

        private const string detailedExampleEC = "<?xml version=\"1.0\"?>\r\n" +
                                               "<Response>\r\n" +
                                               "    <Play>hello.wav</Play>\r\n" +
                                               "    <Delay>5</Delay>\r\n" +
                                               "    <Hangup></Hangup>\r\n" +
                                               "</Response>";

        private const string simpleExampleTPCC = "<?xml version=\"1.0\"?>\r\n" +
                                             "<Response>\r\n" +
                                             "    <Play Party=\"all\">hello.wav</Play>\r\n" +
                                             "</Response>";

        private const string detailedExampleTPCC = "<?xml version=\"1.0\"?>\r\n" +
                                               "<Response>\r\n" +
                                               "    <Play Party=\"all\">hello.wav</Play>\r\n" +
                                               "    <Speak Party=\"all\">The callee will be transfered to number 1001.</Speak>\r\n" +
                                               "    <BlindTransfer TransferorParty=\"callee\" Target=\"1001\"></BlindTransfer>\r\n" +
                                               "</Response>";
        private const string Note = "<b>Note:</b> CallId is only considered in case of third party call controlling. Party is only considered for third party call control, but in this case it is mandatory.";
        private const string usedInNotifyEC =
            "Play command is used in OzML responses to this notification: GoTo, RecordCompleted, DtmfEntered, SMSDeliveryReport, IncomingSMS, IncomingCall, CallConnected.";
        private const string usedInNotifyTPCC =
            "Play command is used in OzML responses to this notification: CallChanged, RecordCompleted.";
        #endregion

        #region Properties

        [OzA_Api_Param("AudioFile",
            "Wav or MP3 file to play. When relative path provided, it will be relative to ContentStorage\\Static directory in Ozeki Phone System XE install directory. It can be HTTP URL as well where it's downloaded and cached (based on the webserver settings).",
            "hello.wav", true, true)]
        public string AudioFile { get; set; }

        // Passed to the playback constructors in CreatePlayerFromFile. The constructor sets it to
        // false by default.
        [OzA_Api_Param("Repeat", "Repeat audio file", "false", false, false)]
        public bool Repeat { get; set; }

        // In seconds. OnStarted multiplies it by 1000 for the timer, and zero or a negative value
        // leaves playback without a time limit.
        [OzA_Api_Param("Timeout", "Stop playing audio file when this amount of seconds are elapsed and playing is still in progress.", "10", false, false)]
        public int Timeout { get; set; }

        // Parsed only when the context has no call, where ParsePartyParam is called with its
        // mandatory flag set. getCallParty then converts the result for the session audio calls.
        [OzA_Api_Param("Party",
            "Which party will hear the played audio. It's value can be 'caller', 'callee' or 'all'.",
            "caller", false, false)]
        public string Party { get; set; }

        // Looked up with FindSession on the third-party path only. It is ignored when the context
        // already holds a call.
        [OzA_Api_Param("CallId",
            "ID of the call to play audio file. If this command is in a response to a call notification, this parameter will be the ID of that call and can be omitted.",
            "345fad34", false, false)]
        public string CallId { get; set; }

        // Teardown depends on which path ran. The extension-control path leaves _session null and
        // has a connector, while the third-party path has a session and no connector, which is why
        // the player is stopped and disposed in two separate branches.
        protected override void OnCleanUp()
        {
            //Dispose those objects which are not used anymore
            if (_playTimer != null)
            {
                _playTimer.Stop();
                _playTimer.Dispose();
            }
            if (_session != null)
            {
                _session.DisconnectAudioSender(getCallParty(_party), _audioPlayer);
            }
            if (_mediaConnector != null)
            {
                // The Stopped handler is removed before Stop, so stopping the player here does not
                // reach OnCompleted again from inside cleanup.
                _audioPlayer.Stopped -= audioStopped;
                _audioPlayer.Stop();
                _mediaConnector.Disconnect(_audioPlayer, _sender);
                _sender.Dispose();
                _audioPlayer.Dispose();
                _mediaConnector.Dispose();
            }
            else if (_audioPlayer != null)
            {
                _audioPlayer.Stopped -= audioStopped;
                _audioPlayer.Stop();
                _audioPlayer.Dispose();
            }
        }

        public override string Name
        {
            get { return "Play"; }
        }

        public override string Description
        {
            get { return "Plays an audio file (local or downloaded from URL) when an API extension call is in progress. It also capable of playing it into an existing call for the parties respectively."; }
        }

        public override bool RequestSupported
        {
            get { return true; }
        }

        public override bool ResponseSupported
        {
            get { return true; }
        }

        public override bool NeedCall
        {
            get { return false; }
        }
        public override List<OzApi_ResponseCodes> Responses { get { return new List<OzApi_ResponseCodes>() { OzApi_ResponseCodes.PlayFileMissingOrInvalid }; } }

        public override OzApi_CommandCategory Category { get { return OzApi_CommandCategory.ThirdPartyCallControl; } }

        #endregion

        #region Methods

        //Creates the WAV or MP3 playback from the given stream
        protected AudioStreamPlayback CreatePlayerFromFile(FileStream stream, string name, out string error)
        {
            // The error stays empty on success. Callers test the returned player for null and pass
            // the error on to OnErrorOccured.
            error = string.Empty;
            // Records which constructor was attempted so the catch block can name the format. For
            // example, a corrupt "intro.mp3" yields "Invalid mp3 file format: " followed by the
            // exception message.
            bool mp3 = false;

            try
            {
                //locking since AudioPlayer is not threadsafe
                lock (_recorderLock)
                {
                    //Wav file
                    if (name.EndsWith(".wav", true, CultureInfo.InvariantCulture))
                    {
                        // The extension test ignores case, so "Hello.WAV" also takes this branch.
                        // The format is chosen by name only, not by the stream content.
                        return new WaveStreamPlayback(stream, this.Repeat, false);
                    }

                    //MP3 file
                    else if (name.EndsWith(".mp3", true, CultureInfo.InvariantCulture))
                    {
                        mp3 = true;
                        return new MP3StreamPlayback(stream, this.Repeat, false);
                    }

                    //Unsupported format
                    error = "Unsupported audio file: " + name;
                    // Any other extension, e.g. ".ogg", returns null with an "Unsupported audio
                    // file" message and no exception.
                    return null;
                }
            }
            catch (Exception e)
            {
                error = string.Format("Invalid {1} file format: {0}", e.Message, mp3 ? "mp3" : "wav");
            }

            //Invalid playback file
            return null;
        }

        // Returns OK as soon as playback has been started or, for URLs, as soon as the download
        // request was accepted. The actual end of playing is reported later through OnCompleted.
        public override OzApi_CommandResultStandard OnStarted(OzApi_Context contextInput)
        {
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;
            // No PBX call in the context means third-party call control. Party must parse and
            // CallId must resolve to a session before anything else is checked, and the first
            // failing result is returned unchanged.
            if (context == null || context.Call == null)
            {
                OzApi_CommandResultStandard result = ThirdPartyCallControlHelper.ParsePartyParam(Party, Name, true, out _party);
                if (result.Code != (int)OzApi_ResponseCodes.OK)
                {
                    return result;
                }

                result = ThirdPartyCallControlHelper.FindSession(context, CallId, Name, out _session);
                if (result.Code != (int)OzApi_ResponseCodes.OK)
                {
                    return result;
                }
            }

            FileStream stream = null;
            string fileName = null;

            if (string.IsNullOrEmpty(AudioFile))
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Missing or invalid parameter '{0}' for command '{1}'", "AudioFile", this.Name));
            }
            if (AudioFile.ToLower().StartsWith("http://"))
            {
                // The callback runs when the content is available, possibly after OnStarted has
                // returned. A null file ends the command without an error. Otherwise the URL
                // serves as the name for the extension check, and the same timeout logic as the
                // local path applies.
                var downloadResult = _contentManager.GetContentFromUrl(AudioFile, contentFile =>
                {
                    if (contentFile == null)
                    {
                        OnCompleted(false);
                    }
                    else
                    {
                        if (InitPlayer(contentFile.GetStream(), contentFile.Url, context) &&
                            Timeout > 0)
                        {
                            _playTimer = new System.Timers.Timer(Timeout * 1000);
                            _playTimer.Elapsed += delegate(object sender, ElapsedEventArgs args)
                            {
                                OnCompleted(false);
                            };
                            _playTimer.AutoReset = false;
                            _playTimer.Start();
                        }
                    }
                });

                // This result reflects only the download request. DownloadFailed and FileTooLarge
                // become InvalidParameter, and every other outcome is reported as OK while
                // playback may still be pending in the callback.
                if (downloadResult == OzML.ContentProvider.UrlContentResult.DownloadFailed)
                {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Remote audio file not found {0}", AudioFile));
                }
                else if (downloadResult == OzML.ContentProvider.UrlContentResult.FileTooLarge)
                {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Remote audio file {0} is too large, limit {1}", AudioFile, _contentManager.UrlContentLimit));
                }
                else
                {
                    return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);
                }
            }

            string path = null;

            // A relative name such as "hello.wav" is combined with
            // ContentManager.StaticContentDir, while a rooted path like "D:/audio/hello.wav" is
            // used unchanged.
            if (Path.IsPathRooted(AudioFile))
            {
                path = AudioFile;
            }
            else
            {
                path = Path.Combine(ContentProvider.ContentManager.StaticContentDir, AudioFile);
            }

            // A null stream means the content manager could not supply the file. It is reported as
            // not found, using the name as given.
            stream = _contentManager.GetLocalContent(path);
            fileName = AudioFile;

            if (stream == null)
            {
                return new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter, string.Format("Audio file not found at {0}", AudioFile));
            }

            OzLogger.Log(contextInput.User.LogSource, LogLevel.Info, contextInput.ToString() + " - " + "Playing file " + fileName);

            // With Timeout 10, a 10000 ms timer is started. AutoReset false makes it fire once and
            // call OnCompleted(false). If InitPlayer fails it has already reported the error and
            // completed the command, yet OK is still returned here.
            if (InitPlayer(stream, fileName, context) &&
                            Timeout > 0)
            {
                _playTimer = new System.Timers.Timer(Timeout * 1000);
                _playTimer.Elapsed += delegate(object sender, ElapsedEventArgs args)
                    {
                        OnCompleted(false);
                    };
                _playTimer.AutoReset = false;
                _playTimer.Start();
            }
            return new OzApi_CommandResultStandard(OzApi_ResponseCodes.OK);

        }
        //Gets an example request header
        public override string GetExampleRequestHeader()
        {
            return "https://127.0.0.1:9508/api?command=Play&Party=caller&CallId=Nt3uh&AudioFile=welcome.wav&Repeat=false&Username=HTTP_User_1&Password=qwe123";
        }

        // Returns true only when playback has started. Every false return has already raised
        // OnErrorOccured and OnCompleted, so callers just skip the timer.
        protected bool InitPlayer(FileStream stream, string fileName, OzApi_Context contextInput)
        {
            OzApi_ContextPbx context = contextInput as OzApi_ContextPbx;
            // Extension-control path: the player feeds a PhoneCallAudioSender through a
            // MediaConnector, and the sender is attached to the call from the context.
            if (context != null && context.Call != null)
            {
                //Create player based on the file extension
                string error;
                _audioPlayer = CreatePlayerFromFile(stream, fileName, out error);
                if (_audioPlayer == null)
                {
                    OnErrorOccured(new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter,
                        string.Format("Missing or invalid parameter '{0}' for command '{1}'", error, "Play")), null);
                    OnCompleted(false);
                    return false;
                }

                _sender = new PhoneCallAudioSender();

                //Create pipe to send the audio of the player to the phone call
                _mediaConnector = new MediaConnector();
                _mediaConnector.Connect(_audioPlayer, _sender);

                //Attach event handlers to objects
                _audioPlayer.Stopped += audioStopped;

                //Attach the sender to the call. Pipe only streams audio if sender is attached to a call
                _sender.AttachToCall(context.Call);

                //Start playback
                _audioPlayer.Start();

                return true;
            }

            // Third-party path: the session found in OnStarted must currently be in a call.
            // Otherwise the file name is reported as the invalid parameter.
            if (!_session.SessionState.IsInCall())
            {
                OnErrorOccured(new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", fileName, "Play")), null);
                OnCompleted(false);
                return false;
            }

            // Completes the command once the session reaches a completed state, so playback into a
            // call that has ended does not keep the command open.
            _session.SessionStateChanged += delegate(object sender, SessionStateChangeEventArgs e)
            {
                if (e.SessionState.IsCompleted())
                {
                    OnCompleted(false);
                }
            };

            //Create player based on the file extension
            string sessionError;

            _audioPlayer = CreatePlayerFromFile(stream, fileName, out sessionError);
            if (_audioPlayer == null)
            {
                OnErrorOccured(new OzApi_CommandResultStandard(OzApi_ResponseCodes.InvalidParameter,
                    string.Format("Missing or invalid parameter '{0}' for command '{1}'", sessionError, "Play")), null);
                OnCompleted(false);
                return false;
            }

            // Here the player is connected straight to the session for the selected party, with no
            // connector or separate sender.
            _session.ConnectAudioSender(getCallParty(_party), _audioPlayer);

            //Attach event handlers to objects
            _audioPlayer.Stopped += audioStopped;

            //Start playback
            _audioPlayer.Start();

            return true;
        }

        // Playback that ends on its own or through Stop completes the command. OnCleanUp
        // unsubscribes this handler before stopping the player.
        void audioStopped(object sender, EventArgs e)
        {
            OnCompleted(false);
        }

        // Converts the parsed session party by a direct cast into the CallParty the session audio
        // methods take.
        CallParty getCallParty(SessionParty party)
        {
            return (CallParty)party;
        }
        #endregion

        #region Constructor

        // Each command gets its own content manager, which is used both for URL downloads and for
        // local file reads.
        public OzApi_Command_Play()
        {
            this.Repeat = false;
            _contentManager = new ContentProvider.ContentManager();
        }
        #endregion
    }
}
