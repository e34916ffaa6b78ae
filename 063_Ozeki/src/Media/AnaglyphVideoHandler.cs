/*
 * Merges two video streams into one anaglyph stream. Each of the two VideoSource receivers stores
 * only its latest frame under `sync` and signals the worker thread. The worker wakes on that
 * signal, or after 100 ms, and tries to build one output frame. A frame is built only when both
 * sides hold a frame of the same width, height and frame rate. The result is sent through
 * SendMediaData, and both stored frames are then cleared, so each output needs a fresh pair.
 * Dispose stops the loop and disposes both sources.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using AForge.Imaging.Filters;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Convenient video processing class for anaglyph effect.
    /// </summary>
    public class AnaglyphVideoHandler : VideoSender
    {
        /// <summary>
        /// Latest frame from VideoSource1; used as the overlay image and as the source of the
        /// output's format and timestamp.
        /// </summary>
        private VideoData videoData1;
        private VideoData videoData2;
        /// <summary>
        /// Guards both stored frames, the filter swap and the converter setup.
        /// </summary>
        private readonly object sync;
        private BitmapConverter converter;
        private StereoAnaglyph anaglyphFilter;
        private readonly Thread workingThread;
        private bool started;
        private readonly AutoResetEvent autoresetEvent;
        private AnaglyphAlgorithm algorithm;
        /// <summary>
        /// Size the converter was last initialised for; 0 until the first matching pair arrives.
        /// </summary>
        private int currentWidth;
        private int currentHeight;
        /// <summary>
        /// 0 until Dispose runs, then 1; set by Interlocked so the cleanup runs once.
        /// </summary>
        private int disposed;

        public AnaglyphVideoHandler()
            : this(AnaglyphAlgorithm.ColorAnaglyph)
        {
        }

        public AnaglyphVideoHandler(AnaglyphAlgorithm algorithm)
        {
            this.algorithm = algorithm;
            sync = new object();
            autoresetEvent = new AutoResetEvent(false);
            // Filter built once here and rebuilt only when the Algorithm property changes.
            this.anaglyphFilter = new StereoAnaglyph(algorithm);
            this.converter = new BitmapConverter();
            var videoSource1 = new VideoSource();
            videoSource1.MediaDataReceived += source_MediaDataReceived;
            var videoSource2 = new VideoSource();
            videoSource2.MediaDataReceived += source2_MediaDataReceived;
            this.VideoSource1 = videoSource1;
            this.VideoSource2 = videoSource2;
            // Must be true before the thread starts, or WorkingProc would exit at once.
            this.started = true;
            this.workingThread = new Thread(WorkingProc) { IsBackground = true };
            this.workingThread.Start();
        }

        public IVideoReceiver VideoSource1 { get; private set; }
        public IVideoReceiver VideoSource2 { get; private set; }

        /// <summary>
        /// Gets or sets the anaglyph algorithm.
        /// </summary>
        public AnaglyphAlgorithm Algorithm
        {
            get { return algorithm; }
            set
            {
                // Setting the same value skips rebuilding the filter.
                if (algorithm == value)
                {
                    return;
                }
                algorithm = value;
                lock (sync)
                {
                    anaglyphFilter = new StereoAnaglyph(algorithm);
                }
            }
        }


        private void WorkingProc()
        {
            while (started)
            {
                // The 100 ms timeout lets the loop re-check `started` even when no frames arrive.
                autoresetEvent.WaitOne(100, false);

                CreateAnaglyphImg();
            }
        }

        private void source2_MediaDataReceived(object sender, VideoData e)
        {
            lock (sync)
            {
                // Overwrites any frame not yet used, so a faster source only keeps its newest
                // frame.
                this.videoData2 = e;
                autoresetEvent.Set();
            }
        }

        private void source_MediaDataReceived(object sender, VideoData e)
        {
            lock (sync)
            {
                this.videoData1 = e;
                autoresetEvent.Set();
            }
        }

        private void CreateAnaglyphImg()
        {
            Image image1, image2;
            lock (sync)
            {
                // Returns early, leaving both frames stored, when a side is missing or the formats
                // differ.
                if (!InitConverter())
                {
                    return;
                }
                image1 = converter.ByteArrayToObject(videoData1.Data);
                image2 = converter.ByteArrayToObject(videoData2.Data);
            }
            // Rotate180FlipX is the same as a vertical flip; both images get the same flip before
            // filtering.
            image1.RotateFlip(RotateFlipType.Rotate180FlipX);
            image2.RotateFlip(RotateFlipType.Rotate180FlipX);

            // The overlay comes from VideoSource1 and the filtered base from VideoSource2.
            anaglyphFilter.OverlayImage = image1 as Bitmap;
            var newImage = anaglyphFilter.Apply(image2 as Bitmap);

            // Output keeps the format and timestamp of the VideoSource1 frame.
            SendMediaData(new VideoData(videoData1.Format, ConvertToByteArray(newImage), videoData1.Timestamp));
            newImage.Dispose();
            image1.Dispose();
            image2.Dispose();
            // Clearing both frames means the next output waits until both sources deliver again.
            videoData1 = null;
            videoData2 = null;
        }

        private byte[] ConvertToByteArray(Bitmap bmp)
        {
            using (var stream = new MemoryStream())
            {
                bmp.Save(stream, ImageFormat.Bmp);
                var rawDataBuffer = stream.ToArray();
                // A 24-bit BMP has a 14-byte file header plus a 40-byte info header, 54 bytes in
                // all. Removing them leaves only pixel rows, stored bottom-up. For 2×2 pixels with
                // 4-byte row padding, that is 16 bytes.
                var dataBuffer = new byte[rawDataBuffer.Length - 54];
                Array.Copy(rawDataBuffer, 54, dataBuffer, 0, dataBuffer.Length);
                return dataBuffer;
            }
        }

        private bool InitConverter()
        {
            if (videoData1 == null || videoData2 == null)
            {
                return false;
            }
            var format1 = videoData1.Format;
            var format2 = videoData2.Format;
            if (format1.MaxFramerate != format2.MaxFramerate || format1.Height != format2.Height || format1.Width != format2.Width)
            {
                return false;
            }
            // Re-initialises only on a size change. For example, 640×480 followed by 320×240
            // triggers Init, while a repeated 640×480 does not.
            if (currentHeight != format1.Height || currentWidth != format1.Width)
            {
                this.converter.Init(format1.Width, format1.Height, PixelFormat.Format24bppRgb);
            }
            currentHeight = format1.Height;
            currentWidth = format1.Width;
            return true;
        }

        ///<summary>
        /// Releases the unmanaged or managed resources of the AnaglyphVideoHandler such as the sources.
        /// </summary>
        /// <param name="disposing">If true then the managed resources will also be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // The first call swaps 0 to 1 and proceeds; later calls see 1 and return.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            // Ends the worker loop within one 100 ms wait; the thread is not joined.
            started = false;
            if (disposing)
            {
                VideoSource1.Dispose();
                VideoSource2.Dispose();
            }
            base.Dispose(disposing);
        }


    }
}
