using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// This class is the base class of the ImageProviders. Inherits from the VideoReceiver class. The ImageProvider class provides different methods to convert the video frames to images.
    /// </summary>
    public abstract class ImageProvider<T> : VideoReceiver, IImageProvider<T> where T : class
    {
        private object _sync;
        private OzResolution _resolution;
        private IByteArrayConverter<T> _converter;

        private long _flag;

        /// <summary>
        /// Represents the event when the provider is disconnected.
        /// </summary>
        public abstract event EventHandler ProviderDisconnected;

        /// <summary>
        /// Reinitializes the converter.
        /// </summary>
        /// <param name="newFormat">The New VideoFormat.</param>
        protected abstract void ReinitConverter(VideoFormat newFormat);

        /// <summary>
        /// Represents the received VideoData.
        /// </summary>
        public VideoData CurrentVideoData { get; private set; }

        /// <summary>
        /// The current used byte array converter. Gets or sets the converter.
        /// </summary>
        protected IByteArrayConverter<T> Converter
        {
            get
            {
                return _converter;
            }

            set
            {
                _converter = value;
            }
        }

        /// <summary>
        /// Represents the event when the provider received a new image.
        /// </summary>
        public event EventHandler<GenericEventArgs<T>> ImageReady;

        /// <summary>
        /// The constructor of the base class.
        /// </summary>
        /// <param name="converter">The converter.</param>
        protected ImageProvider(IByteArrayConverter<T> converter)
        {
            this._converter = converter;
            _sync = new object();

            VideoFormat format = new VideoFormat(VideoType.RAWBIT24);
            // Only 24-bit raw frames are accepted.
            SetReceiveFormats(format);
        }

        /// <summary>
        /// Converts the received video frame to an image.
        /// </summary>
        protected override void OnDataReceived(object sender, VideoData data)
        {
            if (_converter == null)
                return;

            // This is set before the busy check, so it holds the latest frame even when that
            // frame's conversion is skipped.
            CurrentVideoData = data;

            T result = null;
            try
            {
                // If a conversion is already running on another thread, this frame is skipped
                // rather than waited for.
                if (Interlocked.Exchange(ref _flag, 1) == 1)
                    return;

                // The converter is reinitialised only when the resolution changes. This happens
                // before conversion so that its buffers match the frame.
                if (_resolution == null || _resolution != data.Format.Resolution)
                {
                    ReinitConverter(data.Format);
                    _resolution = data.Format.Resolution;
                }

                result = _converter.ByteArrayToObject(data.Data);
                // The flag is cleared before ImageReady is raised, so the next frame may convert
                // while handlers are still running.
                Interlocked.Exchange(ref _flag, 0);

                if (result == null)
                    return;

                OnImageReady(result);
            }
            catch
            {
                // Any exception, including one thrown by an ImageReady handler, is swallowed. The
                // flag is reset so that later frames still convert.
                Interlocked.Exchange(ref _flag, 0);
            }
        }

        /// <summary>
        /// On the image is ready for the invocation.
        /// </summary>
        /// <param name="image">The image.</param>
        protected void OnImageReady(T image)
        {
            EventHandler<GenericEventArgs<T>> outHandler = ImageReady;
            if (outHandler != null)
            {
                GenericEventArgs<T> args = new GenericEventArgs<T>(image);
                outHandler(this, args);
            }
        }

    }
}
