using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;

namespace Ozeki.Media
{
    /// <summary>
    /// This library can be used to modify the video stream in a predefined manner. Like flipping, or rotating the image.
    /// </summary>
    public class ImageManipulation : VideoHandler
    {
        private object _sync;
        private long _flag;
        private Task _processTask;
        private List<IFilter> _filters;

        /// <summary>
        /// Represents if the library processes the video stream, or passes it to the next element. If it is false, it means that the library does not process the frames.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public ImageManipulation()
        {
            _filters = new List<IFilter>();
            _sync = new object();
        }

        /// <summary>
        /// This method starts or continues the processing of the video stream.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        /// <summary>
        /// This method stops the processing of the video stream.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// This method processes the received video stream. You must not call this method directly, it will be called automatically if there is a valid data available in the buffer.
        /// </summary>
        /// <param name="sender">Object of the sender.</param>
        /// <param name="data">The sent VideoData.</param>
        public override void OnDataReceived(object sender, VideoData data)
        {
            // When stopped or with no filters, frames pass through unchanged. While running, a
            // frame that arrives while the previous task is still busy is dropped, not queued, so
            // the output rate can fall below the input rate.
            if (IsRunning && _filters.Count > 0)
            {
                if (_processTask == null || _processTask.IsCompleted)
                {
                    // The task captures this frame's data. Conversion, the filter chain and
                    // SendData all run on the task, not on the caller's thread.
                    _processTask = new Task(() =>
                    {
                        Bitmap frame = (Bitmap)ToImage(data);
                        Bitmap processed = (Bitmap)Process(frame);
                        frame.Dispose();
                        byte[] byteData = ImageToByteArray.Convert24(processed);

                        VideoFormat format = data.Format;
                        // A filter may change the size, e.g. rotating 640x480 into 480x640. In
                        // that case the format is rebuilt with the processed resolution, and the
                        // framerate and bitrate are kept.
                        if (data.Format.Width != processed.Width || data.Format.Height != processed.Height)
                        {
                            format = format.Modify(new OzResolution(processed.Width, processed.Height), format.MaxFramerate, format.MaxBitrate);
                        }

                        processed.Dispose();

                        VideoData newData = new VideoData(format, byteData, data.Timestamp);
                        SendData(newData);
                    });
                    _processTask.Start();
                }
            }
            else
            {
                SendData(data);
            }
        }

        /// <summary>
        /// This method adds a filter to the collection of filters. The filter will process the video frame.
        /// </summary>
        /// <param name="filter">Filter to add to the collection.</param>
        public void Add(IFilter filter)
        {
            lock (_sync)
            {
                _filters.Add(filter);
            }
        }

        /// <summary>
        /// This method prevents the given filter being completed applied to the video stream.
        /// </summary>
        /// <param name="filter">Not wanted filter.</param>
        public void Remove(IFilter filter)
        {
            lock (_sync)
            {
                _filters.Remove(filter);
            }
        }

        /// <summary>
        /// This method clears all filters from the collection.
        /// </summary>
        public void Clear()
        {
            lock (_sync)
            {
                _filters.Clear();
            }
        }

        /// <summary>
        /// Present the filters from the collection of filters. The filters apply to the stream.
        /// </summary>
        public List<IFilter> Filters
        {
            get
            {
                lock (_sync)
                {
                    if (_filters == null)
                        return null;

                    // Returns a copy taken under the lock, so callers and Process can enumerate it
                    // while Add, Remove or Clear change the list.
                    return _filters.ToList();
                }
            }
        }

        /// <summary>
        /// This method dispose the class.
        /// </summary>
        public void Dispose()
        {
            IsRunning = false;
            Clear();
            lock (_sync)
            {
                _filters = null;
            }

            _sync = null;
        }

        /// <summary>
        /// This method processes the image, in other words, it applies the filters to the given image.
        /// </summary>
        /// <param name="bitmap">Inmput bitmap.</param>
        /// <returns>Process image, with the applied filters.</returns>
        public Image Process(Bitmap bitmap)
        {
            Bitmap result = null;

            // Filters work on a clone, so the caller's bitmap is never handed to a filter.
            result = bitmap.Clone() as Bitmap;

            foreach (IFilter item in Filters)
            {
                // Each filter receives the previous filter's output, so the order of Add calls
                // decides the order of application.
                Bitmap previous = result;
                result = item.Apply(result);
                if (!ReferenceEquals(previous, result))
                    previous.Dispose();
            }

            return result;
        }

        private static Image ToImage(VideoData data)
        {
            BitmapConverter converter = new BitmapConverter();
            // Frame bytes are read as 24 bits per pixel at the format's width and height.
            converter.Init(data.Format.Width, data.Format.Height, PixelFormat.Format24bppRgb);
            return converter.ByteArrayToObject(data.Data);
        }
    }
}
