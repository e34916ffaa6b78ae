/*
 * Combines frames from several video senders into one grid-shaped video and sends the result as
 * raw 24-bit RGB frames. Each source is connected through its own handler, which is a resizer or,
 * when CropPicture is set, a cropping ImageManipulation. Senders, _formatHandlers, _lastImages and
 * _allFrameRates are kept index-aligned, so slot i of each belongs to the same source. Every
 * incoming frame is decoded and cached in its slot. Only a frame from the handler with the highest
 * reported frame rate triggers drawing all cached images into one bitmap and sending it. Start
 * must be called before any frame is processed.
 */
using OzekiSDK;
using Ozeki.Common.Media;
using Ozeki.Media.MonoSource;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Ozeki.Media
{
    public class VideoConcat : VideoSender
    {
        /// <summary>
        /// Static, so one lock is shared by every VideoConcat instance, and the locked source edits
        /// and frame handling of all instances are serialised against each other.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Holds one handler per entry in Senders at the same index. The handlers, not the senders,
        /// raise the MediaDataSent events this class listens to.
        /// </summary>
        private List<VideoHandler> _formatHandlers;
        private MediaConnector _connector;
        /// <summary>
        /// Holds the last decoded frame for each source, by index. Null slots are skipped when the
        /// grid is drawn.
        /// </summary>
        private Image[] _lastImages;
        /// <summary>
        /// Holds the latest MaxFramerate reported by each source. It is re-created as zeros
        /// whenever the source count changes, so the rates are learned again from the next frames.
        /// </summary>
        private double[] _allFrameRates;

        /// <summary>
        /// Holds the handler whose frames trigger output, as chosen by SetMainSender. It holds an
        /// entry of _formatHandlers, not of Senders.
        /// </summary>
        private IVideoSender _mainSender;
        private BitmapConverter _converter;
        /// <summary>
        /// Sets the cell size handed to each handler. It may be null: resizers are then left
        /// without a resolution, and crop filters fall back to 640×480.
        /// </summary>
        private OzResolution _globalCellResolution;

        public bool IsRunning { get; private set; }

        public double FrameRate { get; private set; }

        public List<IVideoSender> Senders { get; private set; }

        /// <summary>
        /// Gives the size of the last composed frame, and stays -1×-1 until the first output frame.
        /// </summary>
        public OzResolution Resolution { get; private set; }

        public ViewMatrix ViewMatrix { get; set; }

        /// <summary>
        /// Read only when a handler is created, so a change affects only sources added or inserted
        /// afterwards.
        /// </summary>
        public bool CropPicture { get; set; }

        /// <summary>
        /// Setting this pushes the new size into every existing handler.
        /// </summary>
        public OzResolution GlobalCellResolution
        {
            get
            {
                return _globalCellResolution;
            }
            set
            {

                _globalCellResolution = value;
                refreshGlobalCellResolution();
            }
        }
        /// <summary>
        /// A resizer takes the new resolution directly. An ImageManipulation is stopped, emptied,
        /// given one crop filter of the new size and restarted.
        /// </summary>
        private void refreshGlobalCellResolution()
        {
            foreach (var handler in _formatHandlers)
            {
                if (handler is VideoResizer)
                {
                    (handler as VideoResizer).SetResolution(_globalCellResolution);
                }
                else if (handler is ImageManipulation)
                {
                    ImageManipulation manipulation = handler as ImageManipulation;
                    manipulation.Stop();
                    manipulation.Clear();
                    manipulation.Add(new OzCropFilter(_globalCellResolution.Width, _globalCellResolution.Height));
                    manipulation.Start();
                }
            }
        }

        /// <summary>
        /// Sets the placeholders used until frames arrive: a resolution and frame rate of -1 and a
        /// 1×1 matrix.
        /// </summary>
        public VideoConcat(OzResolution globalCellResolution = null)
        {
            _connector = new MediaConnector();
            _converter = new BitmapConverter();
            Senders = new List<IVideoSender>();
            _formatHandlers = new List<VideoHandler>();
            Resolution = new OzResolution(-1, -1);
            ViewMatrix = new ViewMatrix(1, 1);
            FrameRate = -1;
            CropPicture = false;
            _globalCellResolution = globalCellResolution;

        }

        /// <summary>
        /// Adds each sender in list order, so list position becomes slot position.
        /// </summary>
        public VideoConcat(List<IVideoSender> desiredSenderList):this()
        {
            

            _connector = new MediaConnector();

            foreach (IVideoSender sender in desiredSenderList)
            {
                AddSource(sender);
            }

        }

        /// <summary>
        /// The matrix is taken if either dimension is positive. Otherwise the 1×1 default from the
        /// chained constructor stays.
        /// </summary>
        public VideoConcat(ViewMatrix desiredMatrix) : this()
        {
            if(desiredMatrix.Column > 0 || desiredMatrix.Row > 0)
            {
                ViewMatrix = desiredMatrix;
            }
        }
        
        /// <summary>
        /// Builds the per-source handler. It is a VideoResizer when CropPicture is false; otherwise
        /// it is an ImageManipulation holding one OzCropFilter, started here before it is returned.
        /// </summary>
        private VideoHandler CreateVideoHandler()
        {
            VideoHandler vh;
            if(!CropPicture)
            {
                VideoResizer resizer = new VideoResizer();
                if(_globalCellResolution != null)
                {
                    resizer.SetResolution(_globalCellResolution);
                }
                vh=resizer;
            }
            else
            {
                ImageManipulation resizer = new ImageManipulation();
                int width = 640;
                int height = 480;

                if( _globalCellResolution != null)
                {
                    width = _globalCellResolution.Width;
                    height = _globalCellResolution.Height;
                }

                resizer.Add(new OzCropFilter(width,height));
                resizer.Start();
                vh=resizer;
            }
            return vh;
        }

        /// <summary>
        /// Resizes _lastImages to the current Senders.Count, so Senders must already be updated.
        /// Adding keeps the existing images at their indices and leaves the new last slot empty.
        /// Removing copies every image except the one at removeIndex, closing the gap. For example,
        /// olds [A,B,C] with removeIndex 1 gives [A,C]: at j=1, k drops to 0 and then returns to 1,
        /// so C lands in slot 1. The first call only allocates an empty array.
        /// </summary>
        private void newImageArrayWithCopy(bool isAdding, int removeIndex = -1)
        {
            if (_lastImages == null)
            {
                _lastImages = new Image[Senders.Count];
                return;
            }

            Image[] olds;

            int i;

            if (isAdding)
            {

                olds = _lastImages;
                _lastImages = new Image[Senders.Count];

                for (i = 0; i < olds.Length; i++)
                {
                    _lastImages[i] = olds[i];
                }
            }
            else
            {//removing
                olds = _lastImages;
                _lastImages = new Image[Senders.Count];
                int j = 0;
                int k = 0;
                while (j < olds.Length)
                {
                    if (removeIndex == j)
                    {
                        k--;
                    }
                    else
                    {
                        _lastImages[k] = olds[j];
                        j++;
                        k++;
                        continue;
                    }

                    j++;
                    k++;

                }


            }
            
            
        }

        /// <summary>
        /// Returns false for a null sender or an index past the end. An index equal to Count
        /// appends through AddSource; the nested lock is re-entrant. A middle insert places the
        /// sender and a new handler at index and shifts later ones. It then replaces both arrays,
        /// so every cached image is dropped and frame rates restart at zero. The new slot gets a
        /// 10×10 white bitmap, shown centred as a small white tile until that source sends a frame.
        /// </summary>
        public bool InsertSource(int index, IVideoSender sender)
        {
            lock (_sync)
            {
                if (sender == null)
                {
                    return false;
                }

                if (index > Senders.Count)
                {
                    return false;
                }

                if (index == Senders.Count)
                {
                    AddSource(sender);
                }
                else if (index < Senders.Count)
                {
                    Senders.Insert(index, sender);
                    var newHandler = CreateVideoHandler();
                    _connector.Connect(sender, newHandler);
                    newHandler.MediaDataSent += Sender_MediaDataSent;
                    _formatHandlers.Insert(index, newHandler);
                    _lastImages = new Image[Senders.Count];
                    _allFrameRates = new double[Senders.Count];

                    //add a white image to the location of inserted sender

                    Bitmap bmp =new Bitmap(10,10,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.Clear(Color.White);

                    }

                    this._lastImages[index] = bmp;
                    
                }

                return true;
            }
        }

        /// <summary>
        /// Connects the sender to a new handler and subscribes to that handler before recording
        /// both at the end of the lists. The image cache grows with its existing images kept, and
        /// frame rates restart at zero.
        /// </summary>
        public bool AddSource(IVideoSender sender)
        {
            lock (_sync)
            {
                if (sender == null)
                {
                    return false;
                }

                var newHandler = CreateVideoHandler();
                _connector.Connect(sender, newHandler);
                newHandler.MediaDataSent += Sender_MediaDataSent;
                Senders.Add(sender);
                _formatHandlers.Add(newHandler);
                newImageArrayWithCopy(true);
                _allFrameRates = new double[Senders.Count];
                return true;
            }
        }

        /// <summary>
        /// Returns false when the sender is null or not listed. The handler at the same index is
        /// disconnected and unsubscribed. Both lists then lose that index, and the cached images
        /// close up around it.
        /// </summary>
        public bool RemoveSource(IVideoSender sender)
        {
            lock (_sync)
            {
                if (sender == null)
                {
                    return false;
                }

                int index = Senders.IndexOf(sender);
                if (index == -1)
                {
                    return false;
                }
                var formatHandler = _formatHandlers[index];
                _connector.Disconnect(sender, formatHandler);
                formatHandler.MediaDataSent -= Sender_MediaDataSent;
                Senders.RemoveAt(index);
                _formatHandlers.RemoveAt(index);
                newImageArrayWithCopy(false, index);
                _allFrameRates = new double[Senders.Count];
                return true;
            }
        }

        public bool ContainsSource(IVideoSender sender)
        {
            lock (_sync)
            {
                return Senders.IndexOf(sender) > -1;
            }
        }

        /// <summary>
        /// Puts to into the slot that held from and connects it to the same handler, so the slot
        /// keeps its grid position and cached image. from is disconnected and no longer listed.
        /// Returns false if from is absent.
        /// </summary>
        public bool SwapSources(IVideoSender from, IVideoSender to)
        {
            lock (_sync)
            {
                int i = Senders.IndexOf(from);
                if (i == -1)
                {
                    return false;
                }

                _connector.Disconnect(Senders[i], _formatHandlers[i]);
                Senders[i] = to;
                _connector.Connect(Senders[i], _formatHandlers[i]);
                return true;
            }
        }

        /// <summary>
        /// Takes a 0-based target slot, rejects values outside 0..Count-1 and looks up the source's
        /// slot before delegating.
        /// </summary>
        public bool SwapSources(IVideoSender source, int to)
        {
            if (to >= Senders.Count || to < 0)
            {
                return false;
            }
            int from = Senders.IndexOf(source);
            if (from == -1)
            {
                return false;
            }
            // The indices are converted to 1-based because the overload below subtracts one.
            return SwapSources(from + 1, to + 1);
        }

        /// <summary>
        /// Takes 1-based slots: from 1 and to 3 exchange entries 0 and 2 of both Senders and
        /// _formatHandlers. Each sender keeps its own handler, so its connection stays as it was.
        /// Cached images and frame rates are not moved; they are refreshed by the next frames.
        /// Returns false if either slot is beyond Count.
        /// </summary>
        public bool SwapSources(int from, int to)
        {

            int F = from - 1;
            int T = to - 1;

            lock (_sync)
            {
                if (F >= Senders.Count || T >= Senders.Count)
                {
                    return false;
                }
                IVideoSender tempSender = Senders[F];
                Senders[F] = Senders[T];
                Senders[T] = tempSender;
                var tempHandler = _formatHandlers[F];
                _formatHandlers[F] = _formatHandlers[T];
                _formatHandlers[T] = tempHandler;
                return true;
            }
        }

        /// <summary>
        /// Disconnects and unsubscribes every sender/handler pair, empties both lists and nulls
        /// both arrays. The next AddSource starts the image cache from an empty array.
        /// </summary>
        public void ClearSources()
        {
            lock (_sync)
            {
                for (int i = 0; i < Senders.Count; i++)
                {
                    _connector.Disconnect(Senders[i], _formatHandlers[i]);
                }
                foreach (var handler in _formatHandlers)
                {
                    handler.MediaDataSent -= Sender_MediaDataSent;
                }
                Senders.Clear();
                _formatHandlers.Clear();
                _lastImages = null;
                _allFrameRates = null;
            }
        }

        /// <summary>
        /// Runs for each frame a handler emits. sender is that handler, so its index is found in
        /// _formatHandlers. Frames are ignored while stopped or when they come from a handler that
        /// is no longer listed. Otherwise the frame's rate is stored, the main handler is re-chosen
        /// and the bytes are decoded into the slot's cached image. Only a frame from the main
        /// handler makes the grid get composed, converted to 24-bit bytes and sent, carrying this
        /// frame's timestamp and FrameRate.
        /// </summary>
        private void Sender_MediaDataSent(object sender, VideoData e)
        {
            if (!IsRunning)
            {
                return;
            }

            lock (_sync)
            {
                IVideoSender videoSender = (IVideoSender)sender;
                int videoSenderIndex = _formatHandlers.IndexOf(videoSender as VideoHandler);
                if (videoSenderIndex < 0)
                {
                    return;
                }
                _allFrameRates[videoSenderIndex] = e.Format.MaxFramerate;
                SetMainSender();
                // Re-initialised with this frame's own size every time, so each source's frame is
                // decoded at its own dimensions.
                _converter.Init(e.Format.Width, e.Format.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                var image = _converter.ByteArrayToObject(e.Data);
                _lastImages[videoSenderIndex] = image;

                if (videoSender == null || !videoSender.Equals(_mainSender))
                {
                    return;
                }
                int Height = -1;
                int Width = -1;
                Bitmap combinedImage = CombineImagesToOneByGrid(ref Height, ref Width);
                // Resolution follows the composed canvas, which changes when the largest cached
                // image or the matrix changes.
                if (Resolution.Height != Height || Resolution.Width != Width)
                {
                    Resolution = new OzResolution(Width, Height);
                }
                byte[] returnByteArray = ImageToByteArray.Convert24(combinedImage);
                combinedImage.Dispose();
                VideoData returnVideoData = new VideoData(new VideoFormat(VideoType.RAW, FrameRate, Resolution, OzPixelFormat.Format24bppRgb), returnByteArray, e.Timestamp);
                SendMediaData(returnVideoData);
            }
        }

        /// <summary>
        /// Sizes every cell to the largest width and the largest height among the cached images,
        /// and makes a black canvas of Column × Row cells. Non-null images are placed in slot
        /// order, left to right, and a new row starts once the columns fill the canvas width. Null
        /// slots are skipped, so later images move up into their cells. Smaller images are centred
        /// in their cell. For example, Column 2 and Row 1 with images of 640×480 and 320×240 give a
        /// 1280×480 canvas, and the second image is drawn at (800, 120). Height and Width return
        /// the canvas size.
        /// </summary>
        private Bitmap CombineImagesToOneByGrid(ref int Height, ref int Width)
        {
            Bitmap returner = null;
            List<Bitmap> smallBitMaps = new List<Bitmap>();
            try
            {
                int maxWidth = 0;
                int maxHeight = 0;
                int readyPicturesTotalWidth = 0;

                foreach (Image image in _lastImages)
                {
                    if (image != null)
                    {
                        // Draws from copies that are disposed in finally, so the cached images are
                        // left untouched.
                        Bitmap bitmap = new Bitmap(image);
                        smallBitMaps.Add(bitmap);
                        if (maxHeight < image.Height)
                        {
                            maxHeight = image.Height;
                        }
                        if (maxWidth < image.Width)
                        {
                            maxWidth = image.Width;
                        }
                        readyPicturesTotalWidth += image.Width;
                    }
                }
                Height = maxHeight * ViewMatrix.Row;
                Width = maxWidth * ViewMatrix.Column;
                returner = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                using (Graphics gra = Graphics.FromImage(returner))
                {
                    int currentWidth = 0;
                    int currentHeight = 0;
                    int coloumnCounter = 0;
                    gra.Clear(Color.Black);

                    foreach (Bitmap smallSize in smallBitMaps)
                    {
                        if (coloumnCounter * maxWidth == returner.Width)
                        {
                            currentHeight += maxHeight;
                            currentWidth = 0;
                            coloumnCounter = 0;
                        }

                        if (maxHeight > smallSize.Height || maxWidth > smallSize.Width)
                        {
                            int widthOffset = maxWidth - smallSize.Width;
                            int heightOffset = maxHeight - smallSize.Height;
                            widthOffset /= 2;
                            heightOffset /= 2;
                            gra.DrawImage(smallSize, new Rectangle(currentWidth + widthOffset, currentHeight + heightOffset, smallSize.Width, smallSize.Height));
                        }
                        else
                        {
                            gra.DrawImage(smallSize, new Rectangle(currentWidth, currentHeight, smallSize.Width, smallSize.Height));
                        }
                        currentWidth += maxWidth;
                        coloumnCounter++;
                    }
                }
                return returner;
            }
            catch (Exception e)
            {
                // Disposes the partly built canvas before the exception is passed on, so the
                // caller never receives it.
                returner?.Dispose();
                throw e;
            }
            finally
            {
                foreach (Bitmap smallBitMap in smallBitMaps)
                {
                    smallBitMap.Dispose();
                }
            }
        }

        /// <summary>
        /// Picks the index with the highest stored rate. Because of &gt;=, a later index wins a
        /// tie, so rates [25, 30, 30] choose index 2. The handler at that index becomes the main
        /// handler, and FrameRate takes that rate. Sources that have not sent since the last change
        /// of source count still hold zero.
        /// </summary>
        private void SetMainSender()
        {
            double maxValue = -1;
            int maxIndex = -1;
            for (int i = 0; i < _allFrameRates.Length; i++)
            {
                if (_allFrameRates[i] >= maxValue)
                {
                    maxValue = _allFrameRates[i];
                    maxIndex = i;
                }
            }

            if (_mainSender == null || !_mainSender.Equals(Senders[maxIndex]))
            {
                _mainSender = _formatHandlers[maxIndex];
            }

            if (FrameRate != maxValue)
            {
                FrameRate = maxValue;
            }
        }

        /// <summary>
        /// Only gates frame handling in Sender_MediaDataSent. Frames that arrive while stopped are
        /// neither cached nor counted.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Stops processing and drops the sender list; Senders is null afterwards.
        /// </summary>
        public void Dispose()
        {
            Stop();
            if (Senders != null)
            {
                Senders.Clear();
                Senders = null;
            }
        }
    }
}
