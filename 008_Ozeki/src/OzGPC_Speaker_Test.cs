/*
 * Builds a speaker test panel. A text-to-speech input produces a wav file, and a play button
 * queues that file on the speaker handler passed to the constructor. The play button starts
 * disabled and is enabled once the TTS control reports a finished file. It is disabled again while
 * a file plays and re-enabled when the speaker raises its playback-completed event. Whenever a
 * newer file replaces the current one, the older path is remembered, and those remembered files
 * are deleted on dispose.
 */
using Ozeki.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A desk for the speaker tests
    /// </summary>
    public class OzGPC_Speaker_Test : OzGPC_TestDevice
    {
        IOzSpeakerAudioQueue_Handler _speaker;

        /// <summary>
        /// Play button for speaker testing
        /// </summary>
        OzGPC_Button _playBtn;

        /// <summary>
        /// Audio TTS option
        /// </summary>
        OzGPC_AudioTextToSpeech _audioTextToSpeech;

        /// <summary>
        /// Audio data
        /// </summary>
        OzTextToSpeechDetails Audio;

        /// <summary>
        /// Path of temp files, what we need to delete
        /// </summary>
        List<string> _filesToDelete;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public OzGPC_Speaker_Test(IOzSpeakerAudioQueue_Handler device) : base(((OzC)device))
        {
            // The same handler object is also cast to OzC and passed to the base constructor, so
            // it must be both types.
            _speaker = device;
            _filesToDelete = new List<string>();
        }


        /// <summary>
        /// Creates an upload input box for the test dialog.
        /// </summary>
        /// <returns></returns>
        protected override OzGPC CreateTestInputBox()
        {
            OzGPC_List panelList = new OzGPC_List();
            panelList.ItemDistance = "0";

            panelList.CSS.Box.Width = "310px";
            panelList.CSSUpdate();

            _audioTextToSpeech = new OzGPC_AudioTextToSpeech();
            _audioTextToSpeech.CSS.Box.MaxWidth = "310px";
            _audioTextToSpeech.CSSUpdate();
            // The player and the file name box are hidden, so only the voice combo, the text area
            // and the play button below are visible.
            _audioTextToSpeech.Player.CSS.Box.Display = BoxDisplay.None;
            _audioTextToSpeech.Player.CSSUpdate();
            _audioTextToSpeech.FileNameBox.CSS.Box.Display = BoxDisplay.None;
            _audioTextToSpeech.FileNameBox.CSSUpdate();
            _audioTextToSpeech.TxtArea.CSS.Box.MinWidth = "300px";
            _audioTextToSpeech.TxtArea.CSSUpdate();
            _audioTextToSpeech.OnAudioFileChanged += AudioTTS_OnAudioFileChanged;


            var containerX = new OzGPC_Container();
            containerX.CSS.Basic.BoxSizing = BasicUIBoxSizing.BorderBox;
            containerX.CSS.Box.Padding = "0 5px 5px 5px";
            containerX.CSS.Box.Width = "100%";
            containerX.CSS.Background.Background = "lightgrey";
            containerX.CSSUpdate();


            _playBtn = new OzGPC_Button("Play on Speaker");
            // The button stays disabled until AudioTTS_OnAudioFileChanged supplies a generated
            // file.
            _playBtn.Enabled = false;
            _playBtn.CSS.Box.Width = "100%";
            _playBtn.CSSUpdate();
            _playBtn.JS.OnClick += JS_OnClick;

            containerX.Content = _playBtn;

            panelList.Add(_audioTextToSpeech);
            panelList.Add(containerX);
            return panelList;
        }

        /// <summary>
        /// Play Button clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {

            // Audio stays null until the first conversion completes, so a click before then does
            // nothing.
            if (Audio is null)
            {
                return;
            }

            _speaker.QueueAudio(Audio.AbsolutePath, "");
            // The handler removes itself when playback finishes, so each click's subscription
            // lasts for a single playback.
            _speaker.OnAudioPlaybackCompleted += _speaker_OnAudioPlaybackCompleted;  

            if (_playBtn != null)
            {
                _playBtn.Enabled = false;
                _playBtn.Refresh();
            }
            
        }

        /// <summary>
        /// Speaking Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _speaker_OnAudioPlaybackCompleted(object sender, OzEventArgs<string> e)
        {
            // Unsubscribing first keeps this handler from running again on a later playback that
            // this click did not start.
            _speaker.OnAudioPlaybackCompleted -= _speaker_OnAudioPlaybackCompleted;

            if (_playBtn != null)
            {
                _playBtn.Enabled = true;
                _playBtn.Refresh();
            }
        }

        /// <summary>
        /// Audio file has been changed to TTS 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AudioTTS_OnAudioFileChanged(object sender, OzEventArgs<OzTextToSpeechDetails> e)
        {
            // The file being replaced is queued for deletion, and the Contains check stops the
            // same path from being added twice.
            if (Audio != null)
            {
                string fn = Audio.AbsolutePath;
                if (!_filesToDelete.Contains(fn))
                {
                    _filesToDelete.Add(fn);
                }
            }
            Audio = e.Item;
            // Refresh is only sent when the button's state actually changes from disabled to
            // enabled.
            if (_playBtn.Enabled == false)
            {
                _playBtn.Enabled = true;
                _playBtn.Refresh();
            }
        }

        /// <summary>
        /// Bulk removal method for unused temp files.
        /// </summary>
        void DeleteAudioFiles()
        {
            if (_filesToDelete == null)
            {
                return;
            }

            foreach (var path in _filesToDelete)
            {
                // Each delete has its own try block, so one locked or failing file does not stop
                // the rest from being removed.
                try
                {
                    if (string.IsNullOrEmpty(path))
                    {
                        continue;
                    }

                    if (!File.Exists(path))
                    {
                        continue;
                    }
                    File.Delete(path);
                }
                catch
                {
                }
            }

            // Clearing the list means a second call does not retry paths that were already
            // handled.
            _filesToDelete.Clear();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            // IsDisposed is checked again inside the lock, so a caller that waited on SYNC returns
            // at once if another caller finished disposing in the meantime.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // The playback handler is detached before the button is disposed, so a late
                // completion event cannot touch it.
                if (_speaker != null)
                {
                    _speaker.OnAudioPlaybackCompleted -= _speaker_OnAudioPlaybackCompleted;
                }
                DeleteAudioFiles();

                if (_audioTextToSpeech !=null)
                {
                    // The handler is detached before disposing the TTS control, so a conversion
                    // that finishes during teardown does not change Audio.
                    _audioTextToSpeech.OnAudioFileChanged -= AudioTTS_OnAudioFileChanged;
                    _audioTextToSpeech.Dispose();
                    _audioTextToSpeech = null;
                }

                if (_playBtn != null)
                {
                    if (_playBtn.JS != null)
                    {
                        _playBtn.JS.OnClick -= JS_OnClick;
                    }
                    _playBtn.Dispose();
                    _playBtn = null;
                }
                base.Dispose();
            }
           
        }
    }
}
