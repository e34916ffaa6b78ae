/*
 * Exposes a VideoPlayer as a video handler. The player's output is connected into this object,
 * which forwards each frame unchanged downstream. Start, Stop and Pause are passed to the player
 * under a lock, and they do nothing before Init. The player's Stopped event is re-raised with the
 * wrapper as sender.
 */
using Ozeki.Common;

namespace Ozeki.Media
{
    using System;
    using Ozeki.Media.MonoSource;

    internal class VideoPlayerWrapper : VideoHandler
    {
        #region Variables

        private MediaConnector connector;

        private object sync;

        #endregion

        #region ~VideoPlayerWapper

        public VideoPlayerWrapper()
        {
            this.sync = new object();
            this.connector = new MediaConnector();
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> Stopped;

        #endregion

        #region Properties

        protected VideoPlayer InnerVideoPlayer { get; private set; }

        /// <summary>
        /// Reads false until Init has created a player; IsInitialized below behaves the same way.
        /// </summary>
        public bool IsPaused
        {
            get { return this.InnerVideoPlayer != null && this.InnerVideoPlayer.IsPaused; }
        }

        public bool IsInitialized
        {
            get { return this.InnerVideoPlayer != null && this.InnerVideoPlayer.IsInitialized; }
        }

        #endregion

        #region Methods

        #region Event Handler

        private void InnerVideoPlayer_Stopped(object sender, EventArgs e)
        {
            this.OnStopped();
        }

        #endregion

        #region Protected

        private void OnStopped()
        {
            var handler = this.Stopped;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Each call builds a new player, subscribes to its Stopped event, initialises it with the
        /// reader and connects its output to this handler.
        /// </summary>
        public void Init(AVReader initAvReader)
        {
            lock (this.sync)
            {
                this.InnerVideoPlayer = new VideoPlayer();
                this.InnerVideoPlayer.Stopped += new EventHandler<EventArgs>(InnerVideoPlayer_Stopped);
                this.InnerVideoPlayer.Init(initAvReader);
                this.connector.Connect(this.InnerVideoPlayer, this);
            }
        }

        public void Start()
        {
            lock (this.sync)
            {
                if (this.InnerVideoPlayer == null)
                {
                    return;
                }

                this.InnerVideoPlayer.Start();
            }
        }

        public void Stop()
        {
            lock (this.sync)
            {
                if (this.InnerVideoPlayer == null)
                {
                    return;
                }

                this.InnerVideoPlayer.Stop();
            }
        }

        public void Pause()
        {
            lock (this.sync)
            {
                if (this.InnerVideoPlayer == null)
                {
                    return;
                }

                this.InnerVideoPlayer.Pause();
            }
        }

        /// <summary>
        /// Hides the base Dispose. It does nothing before Init. Otherwise it unsubscribes from the
        /// player, disconnects it, disposes it and then disposes the base handler.
        /// </summary>
        public new void Dispose()
        {
            if (this.InnerVideoPlayer == null)
            {
                return;
            }

            this.InnerVideoPlayer.Stopped -= new EventHandler<EventArgs>(InnerVideoPlayer_Stopped);
            lock (this.sync)
            {
                this.connector.Disconnect(this.InnerVideoPlayer, this);
            }

            this.InnerVideoPlayer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Frames from the inner player arrive here and are sent on unchanged.
        /// </summary>
        public override void OnDataReceived(object sender, VideoData data)
        {
            this.SendData(data);
        }

        #endregion

        #endregion
    }
}
