/*
 * Plays hold music or ringback audio into PBX calls. Start subscribes to the call manager's
 * session-created and session-closed events. For each new session, a player is made for the caller
 * and one for the callee, stored under the session ID plus "Caller" or "Callee", and connected as
 * that party's audio sender. Session state changes then start or stop those players, and when the
 * session closes, both are disconnected, stopped, disposed and removed. SetConfig should come
 * before sessions arrive, because the sound is chosen when a session is created; SafeDispose
 * removes the two subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Media;
using Ozeki.VoIP;


namespace Ozeki.PBX
{



    [OzA_NiceTypeName("Music on hold")]
    public class OzPbxMusicOnHold : OzManagedItem
    {
        /// <summary>
        /// Fallback sound, opened from disk or else as an embedded resource of this name; the start
        /// helpers also compare against it to keep ringback silent in some states.
        /// </summary>
        private const string _ringback = "ringback.wav";
        private OzConf_Pbx_Advanced _config;
        /// <summary>
        /// Keyed by GetPlayerId, with two entries per session; the per-session methods lock on this
        /// dictionary while reading or changing it.
        /// </summary>
        private Dictionary<string, OzMusicPlayerEntry> _musicPlayers;

        private static readonly object _sync = new object();
        private static OzPbxMusicOnHold _instance;

        /// <summary>
        /// Lazily creates the single instance; the second null check inside the lock stops two
        /// threads that both saw null from each building one.
        /// </summary>
        public static OzPbxMusicOnHold Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;
                    _instance = new OzPbxMusicOnHold();
                }
                return _instance;
            }
        }

        private OzPbxMusicOnHold()
        {
            _musicPlayers = new Dictionary<string, OzMusicPlayerEntry>();
        }

        /// <summary>
        /// Looks up the player for one side of the session, detaches it from that party, stops it
        /// and disposes it. A missing entry returns without any change. If detaching or disposing
        /// throws, the error is logged and the entry is still removed, so a later call does not
        /// find it again.
        /// </summary>
        private void DisposePlayer(ISession session, bool caller)
        {
            if (_musicPlayers == null)
                return;
            string playerId = GetPlayerId(session, caller);
            lock (_musicPlayers)
            {
                try
                {
                    OzMusicPlayerEntry entry;
                    if (!_musicPlayers.TryGetValue(playerId, out entry))
                        return;
                    AudioStreamPlayback player = entry.Player;
                    session.DisconnectAudioSender(caller ? CallParty.Caller : CallParty.Callee, player);
                    StopStreaming(player);
                    player.Dispose();
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured while disposing player.");
                }
                _musicPlayers.Remove(playerId);
            }
        }

        /// <summary>
        /// Detaches the two call manager handlers added in Start; the per-session state handlers
        /// are not touched here.
        /// </summary>
        protected override void SafeDispose()
        {
            OzPbxCallManager.Instance.SessionCreated -= CallManager_SessionCreated;
            OzPbxCallManager.Instance.SessionClosed -= CallManager_SessionClosed;
        }

        /// <summary>
        /// Read at each session creation, so a new config affects only sessions created afterwards.
        /// </summary>
        public void SetConfig(OzConf_Pbx_Advanced config)
        {
            _config = config;
        }

        void CallManager_SessionCreated(object sender, Ozeki.Media.VoIPEventArgs<ISession> e)
        {
            // Chooses the sound: ringback when there is no config or music on hold is off, the
            // first configured music path when it exists on disk, and otherwise ringback with a
            // warning.
            string music = string.Empty;
            if (_config == null || !_config.EnableMusicOnHold)
            {
                music = _ringback;
            }
            else if (File.Exists(_config.MusicFilePath.FirstItem()))
            {
                music = _config.MusicFilePath.FirstItem();
            }
            else
            {
                music = _ringback;
                OzLogger.Log(M.LogSource, LogLevel.Warning, "File does not exists: '" + _config.MusicFilePath + "', using default audio file instead.");
            }
            ISession session = e.Item;
            // Subscribed before the players exist; a state change arriving in between finds no
            // entries and passes null players, which the start and stop helpers skip.
            session.SessionStateChanged += Session_SessionStateChanged;
            try
            {
                // Caller first, then callee: if creating the caller player throws, the callee
                // player is not created, and the exception is only logged.
                CreatePlayerForSession(session, true, music);
                CreatePlayerForSession(session, false, music);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured while creating player for session.");
            }
        }

        void Session_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            ISession session = sender as ISession;
            if (session == null)
                return;
            ChangeMusicOnHoldState(session, e);
        }

        void CallManager_SessionClosed(object sender, Ozeki.Media.VoIPEventArgs<ISession> e)
        {
            ISession session = e.Item;
            // The state handler is removed before both players of the session are disposed.
            session.SessionStateChanged -= Session_SessionStateChanged;
            StopMusicOnHoldSession(session);
        }

        /// <summary>
        /// Creates a player for one party, records it under its player ID and connects it as that
        /// party's audio sender. When no file or resource matches, it logs an error and connects
        /// nothing. If an entry already exists for the ID, the existing entry is kept in the
        /// dictionary.
        /// </summary>
        private void CreatePlayerForSession(ISession session, bool caller, string fileName)
        {
            AudioStreamPlayback player = GetNewMusicPlayer(fileName);
            if (player == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Failed to create music player, file or resource does not exists: " + fileName);
                return;
            }
            lock (_musicPlayers)
            {
                string playerId = GetPlayerId(session, caller);
                OzMusicPlayerEntry newEntry = new OzMusicPlayerEntry(fileName, player);
                if (!_musicPlayers.ContainsKey(playerId))
                {
                    _musicPlayers.Add(playerId, newEntry);
                }
                
            }
            session.ConnectAudioSender(caller ? CallParty.Caller : CallParty.Callee, player);
        }

        /// <summary>
        /// A name that exists on disk is opened as a file; otherwise it is tried as an embedded
        /// resource of that name, which lets "ringback.wav" work with no file present. Anything not
        /// recognized as WAVE is opened as MP3. Returns null when neither source exists.
        /// </summary>
        private AudioStreamPlayback GetNewMusicPlayer(string fileName)
        {
            if (File.Exists(fileName))
            {
                if (OzSoundFormatRecognizer.IsWaveFile(fileName))
                    return new WaveStreamPlayback(fileName, true, false);
                else
                    return new MP3StreamPlayback(fileName, true, false);
            }
            else
            {
                Stream stream;
                if (OzEmbeddedResourceManager.Instance.TryGetResourceFromAssembly_ByName_AsStream(fileName, out stream, false))
                {
                    if (OzSoundFormatRecognizer.IsWaveFile(stream))
                        return new WaveStreamPlayback(stream);
                    else
                        return new MP3StreamPlayback(stream);
                }
            }
            return null;
        }

        private string GetPlayerId(ISession session, bool caller)
        {
            // Example: session ID "42" gives the keys "42Caller" and "42Callee".
            return caller ? session.SessionID + "Caller" : session.SessionID + "Callee";
        }

        /// <summary>
        /// Takes the file name from the caller entry and falls back to the callee's, so the state
        /// logic has a single name to compare with ringback.
        /// </summary>
        private void ChangeMusicOnHoldState(ISession session, SessionStateChangeEventArgs e)
        {
            OzMusicPlayerEntry entryCaller;
            OzMusicPlayerEntry entryCallee;
            GetPlayersForSession(session, out entryCaller, out entryCallee);
            AudioStreamPlayback playerCaller = null;
            AudioStreamPlayback playerCallee = null;
            string fileName = string.Empty;
            if (entryCaller != null)
            {
                playerCaller = entryCaller.Player;
                fileName = entryCaller.FileName;
            }
            if (entryCallee != null)
            {
                playerCallee = entryCallee.Player;
                if (string.IsNullOrEmpty(fileName))
                    fileName = entryCallee.FileName;
            }
                
            ChangeMusicByState(e.SessionState, playerCaller, playerCallee, fileName);
        }

        /// <summary>
        /// Maps a session state to player actions. ReceivingCall plays to the caller and
        /// DialingCall to the callee, each staying silent when the sound is ringback or unknown.
        /// HangingUp and ClosingCall start the caller player and stop the callee unless the sound
        /// is ringback; CallFailed does the same even for ringback. In-call and ended states stop
        /// both, and any other state leaves them as they are. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        private void ChangeMusicByState(SessionState state, AudioStreamPlayback callerPlayer, AudioStreamPlayback calleePlayer, string fileName)
        {
            try
            {
                switch (state)
                {
                    case SessionState.ClosingCall:
                    case SessionState.HangingUp:
                        StartBothPlayers(callerPlayer, calleePlayer, fileName, false);
                        break;
                    case SessionState.ReceivingCall:
                        StartCallerPlayer(callerPlayer, calleePlayer, fileName);
                        break;
                    case SessionState.DialingCall:
                        StartCalleePlayer(callerPlayer, calleePlayer, fileName);
                        break;
                    case SessionState.CallFailed:
                        StartBothPlayers(callerPlayer, calleePlayer, fileName, true);
                        break;
                    default:
                        if (state.IsInCall() || state.IsSessionEnded())
                            StopBothPlayers(callerPlayer, calleePlayer);
                        break;
                }
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured while changing music on hold state.");
            }
        }

        private void StartBothPlayers(AudioStreamPlayback callerPlayer, AudioStreamPlayback calleePlayer, string fileName, bool ignoreFile)
        {
            // With ignoreFile false, a ringback sound leaves both players untouched.
            if (!ignoreFile && fileName == _ringback)
                return;
            StartStreaming(callerPlayer);
            StopStreaming(calleePlayer);
        }

        private void StopBothPlayers(AudioStreamPlayback callerPlayer, AudioStreamPlayback calleePlayer)
        {
            StopStreaming(callerPlayer);
            StopStreaming(calleePlayer);
        }

        private void StartCallerPlayer(AudioStreamPlayback callerPlayer, AudioStreamPlayback calleePlayer, string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && fileName != _ringback)
                StartStreaming(callerPlayer);
            StopStreaming(calleePlayer);
        }

        private void StartCalleePlayer(AudioStreamPlayback callerPlayer, AudioStreamPlayback calleePlayer, string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && fileName != _ringback)
                StartStreaming(calleePlayer);
            StopStreaming(callerPlayer);
        }

        /// <summary>
        /// Both outputs start as null, so a missing entry or dictionary yields null rather than an
        /// unassigned value.
        /// </summary>
        private void GetPlayersForSession(ISession session, out OzMusicPlayerEntry callerEntry, out OzMusicPlayerEntry calleeEntry)
        {
            callerEntry = null;
            calleeEntry = null;
            if (_musicPlayers == null)
                return;
            lock (_musicPlayers)
            {
                try
                {
                    _musicPlayers.TryGetValue(GetPlayerId(session, true), out callerEntry);
                    _musicPlayers.TryGetValue(GetPlayerId(session, false), out calleeEntry);
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured while changing music on hold state.");
                }
            }
        }

        /// <summary>
        /// Must run before any session gets players; calling it twice would subscribe each handler
        /// twice.
        /// </summary>
        public void Start()
        {
            try
            {
                OzPbxCallManager.Instance.SessionCreated += new EventHandler<VoIPEventArgs<ISession>>(CallManager_SessionCreated);
                OzPbxCallManager.Instance.SessionClosed += new EventHandler<VoIPEventArgs<ISession>>(CallManager_SessionClosed);
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "Failed to start music on hold service.");
            }
        }

        /// <summary>
        /// Starts the player only when it is not already streaming; a null player is skipped, and
        /// start errors are only logged.
        /// </summary>
        private void StartStreaming(AudioStreamPlayback player)
        {
            if (player == null)
                return;
            try
            {
                if (!player.IsStreaming)
                    player.Start();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured while starting stream.");
            }
        }

        /// <summary>
        /// Stops every stored player without removing or disposing it; entries stay until their
        /// session closes.
        /// </summary>
        public void Stop()
        {
            if (_musicPlayers == null)
                return;
            foreach (OzMusicPlayerEntry entry in _musicPlayers.Values)
            {
                try
                {
                    if (entry != null && entry.Player != null)
                        entry.Player.Stop();
                }
                catch (Exception ex)
                {
                    OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured when stopping music on hold service.");
                }
            }
        }

        /// <summary>
        /// Counterpart of StartStreaming: stops the player only when it is streaming, so it can be
        /// called on an idle or null player.
        /// </summary>
        private void StopStreaming(AudioStreamPlayback player)
        {
            if (player == null)
                return;
            try
            {
                if (player.IsStreaming)
                    player.Stop();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(M.LogSource, ex, "An error occured while stopping stream.");
            }
        }

        /// <summary>
        /// Disposes the caller player, then the callee player; each call locks and removes its own
        /// entry.
        /// </summary>
        private void StopMusicOnHoldSession(ISession session)
        {
            DisposePlayer(session, true);
            DisposePlayer(session, false);
        }
    }
}
