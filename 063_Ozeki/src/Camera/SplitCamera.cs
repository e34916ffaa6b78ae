/*
 * Combines several cameras' video into one grid through a VideoConcat. Connect applies the grid
 * shape, cell size and crop from SplitCameraSettings, copies the camera/sender pairs, subscribes
 * to each camera's state changes and feeds in the senders of cameras already in LocalMedia.
 * Cam_CameraStateChanged then keeps the sources in step: a camera reaching LocalMedia adds its
 * first sender and starts the concat if nothing was started yet, while a camera dropping to
 * Disconnected or NotInitalized removes its senders and disconnects the whole split camera once no
 * active camera remains. SplitCameraSettings holds the layout and derives the per-cell resolution.
 */
using Ozeki.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Camera
{
    public class SplitCamera : IDisposable, ICamera
    {
        #region Object
        /// <summary>
        /// Static, so one lock is shared by every SplitCamera instance and source changes on
        /// different split cameras also serialize.
        /// </summary>
        private static readonly object _sync = new object();
        #endregion

        #region Private members
        /// <summary>
        /// Copy of the settings' pairs; null before Connect and after Disconnect. A camera may
        /// appear in several pairs, and the lookups below return every match.
        /// </summary>
        private List<KeyValuePair<ICamera, IVideoSender>> _cameraList;

        /// <summary>
        /// Created in the constructor and set to null only when Dispose releases it.
        /// </summary>
        private VideoConcat _videoConcat;

        /// <summary>
        /// Read only by Connect, so settings passed to UpdateSettings take effect at the next
        /// Connect.
        /// </summary>
        private SplitCameraSettings _settings;
        #endregion

        #region Public properties
        public IAudioSender AudioChannel
        {
            get
            {
                // The split camera carries no audio.
                return null;
            }
        }

        public IVideoSender VideoChannel
        {
            get
            {
                return _videoConcat;
            }
        }

        /// <summary>
        /// Sources of the split ip camera.
        /// </summary>
        public List<IVideoSender> Sources
        {
            get
            {
                // Returns a snapshot copy, so callers cannot change the concat's sender collection
                // through it.
                return _videoConcat == null ? null : _videoConcat.Senders.ToList();
            }
        }

        public int StateCode
        {
            get { return (int)State; }
        }

        /// <summary>
        /// An OzResolution value for setting up the image size.
        /// </summary>
        public OzResolution Resolution
        {
            get { return _videoConcat == null ? null : _videoConcat.Resolution; }
            // Assigned values are ignored; the size always comes from the concat.
            set { }
        }

        /// <summary>
        /// Gets state of the IP-Camera.
        /// </summary>
        public CameraState State { get { return (GetActiveCameraCount() == 0 ? CameraState.Disconnected : CameraState.LocalMedia); } }

        /// <summary>
        /// Gets the endpoint of the camera.
        /// </summary>
        public string Host
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the user name to connect to the resource.
        /// </summary>
        public string UserName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the password to connect to the resource.
        /// </summary>
        public string Password
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Returns state of the camera.
        /// </summary>
        public bool Capturing
        {
            // False once the concat has been released by Dispose.
            get { return _videoConcat == null ? false : _videoConcat.IsRunning; }
        }

        /// <summary>
        /// Returns true after the video channel of the camera was initalied.
        /// </summary>
        public bool Initialized { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the sources have changed.
        /// </summary>
        public event EventHandler<EventArgs> SourcesChanged;

        /// <summary>
        /// Occurs when the state of the camera has changed.
        /// </summary>
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        /// <summary>
        /// Occurs when state has been changed.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Called when disposed event raised
        /// </summary>
        public event EventHandler<EventArgs> Disposed;
        #endregion

        /// <summary>
        /// Only builds the concat and stores the settings; no camera is touched until Connect.
        /// </summary>
        public SplitCamera(SplitCameraSettings settings)
        {
            _videoConcat = new VideoConcat();
            _settings = settings;
            Initialized = false;
        }

        #region Public methods
        public void UpdateSettings(SplitCameraSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// SourcesChanged fires at most once per call, and only if some AddSource returned true;
        /// adding [a, b] with a already present fires once, for b.
        /// </summary>
        private void AddSources(List<IVideoSender> sources)
        {
            if (_videoConcat == null || sources == null)
            {
                return;
            }

            // SourcesChanged is called as a chain reaction. Same event is registered in multiple places.
            // Avoid infinite loops with locking object.
            lock (_sync)
            {
                bool add_res = false;
                foreach (IVideoSender item in sources)
                {
                    if (_videoConcat.AddSource(item))
                    {
                        add_res = true;
                    }
                }

                if (add_res)
                {
                    CallOnSourcesChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors AddSources: one SourcesChanged only when at least one removal succeeded.
        /// </summary>
        private void RemoveSources(List<IVideoSender> sources)
        {
            if (_videoConcat == null || sources == null)
            {
                return;
            }

            lock (_sync)
            {
                bool rem_res = false;
                foreach (IVideoSender item in sources)
                {
                    if (_videoConcat.RemoveSource(item))
                    {
                        rem_res = true;
                    }
                }

                if (rem_res)
                {
                    CallOnSourcesChanged();
                }
            }
        }

        public void Start()
        {
            if (_videoConcat == null)
            {
                return;
            }

            _videoConcat.Start();
        }

        /// <summary>
        /// Stops the concat but keeps its sources and the camera subscriptions; Dispose uses the
        /// same helper with release enabled.
        /// </summary>
        public void Stop()
        {
            StopVideoConcat();
        }

        public void Connect()
        {
            if (_videoConcat == null)
            {
                return;
            }

            // ViewMatrix receives columns first, then rows.
            _videoConcat.ViewMatrix = new ViewMatrix(_settings.Columns, _settings.Rows);
            // CellResolution is recomputed on each read and is null when rows or columns are not
            // positive.
            _videoConcat.GlobalCellResolution = _settings.CellResolution;
            _videoConcat.CropPicture = _settings.Crop;

            // A copy of the settings' list is held, so the Clear in Disconnect leaves the caller's
            // Senders list intact.
            _cameraList = _settings.Senders == null ? null : _settings.Senders.ToList();

            // With no pairs the method returns before subscribing, so no camera state change can
            // later bring this camera up.
            if (_cameraList == null || _cameraList.Count == 0)
            {
                return;
            }

            // Subscribing happens before the active check, so cameras that reach LocalMedia later
            // are still added by the state handler.
            SubscribeEvents();

            List<KeyValuePair<ICamera, IVideoSender>> pairs = _cameraList.ToList();
            List<IVideoSender> senders = new List<IVideoSender>();
            foreach (KeyValuePair<ICamera, IVideoSender> item in pairs)
            {
                // Only cameras currently in LocalMedia contribute, and pairs with a null camera
                // are skipped.
                if (item.Key != null && item.Key.State == CameraState.LocalMedia)
                {
                    senders.Add(item.Value);
                }
            }

            // When no camera is active yet, the camera stays uninitialised and the concat is not
            // started until a camera reaches LocalMedia.
            if (senders.Count == 0)
            {
                return;
            }

            AddSources(senders);
            // Initialized is set before Start so the state handler does not start the concat a
            // second time.
            Initialized = true;

            // Start video concat
            Start();

            CallOnStateChanged(CameraState.LocalMedia);
        }

        public void Disconnect()
        {
            // Must run before the list is cleared, because UnsubscribeEvents walks _cameraList to
            // find the cameras to detach from.
            UnsubscribeEvents();

            if (_cameraList != null)
            {
                _cameraList.Clear();
                _cameraList = null;
            }

            if (_videoConcat != null)
            {
                _videoConcat.Stop();
                _videoConcat.ClearSources();

                // Raised whenever the concat exists, even if it had no sources.
                CallOnSourcesChanged();
            }

            Initialized = false;

            // Disconnected is reported even if the camera was never connected.
            CallOnStateChanged(CameraState.Disconnected);
        }

        /// <summary>
        /// Counts pairs, not distinct cameras: pairs (A,s1), (A,s2), (B,s3) with A and B in
        /// LocalMedia give 3.
        /// </summary>
        public int GetActiveCameraCount()
        {
            if (_cameraList == null)
            {
                return 0;
            }

            int num = 0;

            // Iterates a copy so the list can change during the loop without breaking enumeration.
            List<KeyValuePair<ICamera, IVideoSender>> pairs = _cameraList.ToList();
            foreach (KeyValuePair<ICamera, IVideoSender> item in pairs)
            {
                if (item.Key != null && item.Key.State == CameraState.LocalMedia)
                {
                    num++;
                }
            }

            return num;
        }
        #endregion

        private void CallOnSourcesChanged()
        {
            this.SourcesChanged?.Invoke(this, EventArgs.Empty);
        } // CallOnSourcesChanged

        private void CallOnStateChanged(CameraState state)
        {
            this.CameraStateChanged?.Invoke(this, new CameraStateEventArgs(state));
            this.StateChanged?.Invoke(this, EventArgs.Empty);
        } // CallOnStateChanged

        #region Events
        private void SubscribeEvents()
        {
            if (_cameraList == null)
            {
                return;
            }

            foreach (KeyValuePair<ICamera, IVideoSender> pair in _cameraList)
            {
                if (pair.Key != null)
                {
                    pair.Key.CameraStateChanged += Cam_CameraStateChanged;
                }
            }
        }

        private void UnsubscribeEvents()
        {
            if (_cameraList == null)
            {
                return;
            }

            foreach (KeyValuePair<ICamera, IVideoSender> pair in _cameraList)
            {
                if (pair.Key != null)
                {
                    pair.Key.CameraStateChanged -= Cam_CameraStateChanged;
                }
            }
        }

        /// <summary>
        /// Only NotInitalized, Disconnected and LocalMedia change sources; other states are
        /// ignored.
        /// </summary>
        private void Cam_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            ICamera camera = sender as ICamera;
            if (camera == null)
            {
                return;
            }

            // Add / remove sources
            switch (e.State)
            {
                case CameraState.NotInitalized:
                case CameraState.Disconnected:
                    {
                        // Remove from senders
                        RemoveSources(GetSenders(camera));
                        // When the last active camera drops, Disconnect detaches from every
                        // camera, so a later LocalMedia change no longer reaches this handler
                        // until Connect runs again.
                        if (GetActiveCameraCount() == 0)
                        {
                            Disconnect();
                        }
                        break;
                    }
                case CameraState.LocalMedia:
                    {
                        // Add to senders
                        IVideoSender video = GetFirstSender(camera);
                        // Only the camera's first sender is added here, whereas Connect adds the
                        // sender of every active pair.
                        if (video != null)
                        {
                            AddSources(new List<IVideoSender> { video });
                            // Covers a Connect that found no active camera: the first camera to
                            // reach LocalMedia starts the concat and reports LocalMedia once.
                            if (!Initialized)
                            {
                                Initialized = true;
                                Start();
                                CallOnStateChanged(CameraState.LocalMedia);
                            }
                        }

                        break;
                    }
            }
        }
        #endregion

        #region Get senders
        private List<IVideoSender> GetSenders(ICamera camera)
        {
            // Null when the camera or the list is null; an unknown camera gives an empty list.
            if (camera == null || _cameraList == null)
            {
                return null;
            }

            return _cameraList.Where((x) => x.Key == camera).Select((x) => x.Value).ToList();
        }

        private IVideoSender GetFirstSender(ICamera
            camera)
        {
            List<IVideoSender> senders = GetSenders(camera);
            if (senders.Count > 0)
            {
                return senders[0];
            }

            return null;
        }
        #endregion

        // Dispose related
        private void StopVideoConcat(bool dispose = false)
        {
            if (_videoConcat == null)
            {
                return;
            }

            _videoConcat.Stop();
            // Releasing also clears and disposes the concat and nulls it, after which Start,
            // Connect and the source helpers return early.
            if (dispose)
            {
                _videoConcat.ClearSources();
                _videoConcat.Dispose();
                _videoConcat = null;
            }
        }

        public void Dispose()
        {
            // Disconnect runs first so camera handlers are detached and Disconnected is reported
            // while the concat still exists.
            this.Disconnect();

            StopVideoConcat(true);

            // Inform listeners
            Disposed?.Invoke(this, EventArgs.Empty);
        } // Dispose()
    }

    /// <summary>
    /// Grid layout, total output size, crop flag and camera/sender pairs read by
    /// SplitCamera.Connect.
    /// </summary>
    public class SplitCameraSettings
    {
        public int Rows { get; set; }
        public int Columns { get; set; }
        /// <summary>
        /// Width and Height are the whole grid size, divided among the cells by
        /// CalculateCellResolution.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Crop { get; set; }

        /// <summary>
        /// An OzResolution value for setting up the cell size of each seperated camera image.
        /// The video resolution of each camera image will be proportionally equal to the cell size defined in the second parameter.
        /// </summary>
        /// The result value is the cell resolution of the video stream to be displayed.
        public OzResolution CellResolution
        {
            get
            {
                return CalculateCellResolution();
            }
        }

        public List<KeyValuePair<ICamera, IVideoSender>> Senders { get; set; }

        /// <summary>
        /// Defaults give a single 640x480 cell without cropping.
        /// </summary>
        public SplitCameraSettings(List<KeyValuePair<ICamera, IVideoSender>> sources, int width = 640, int height = 480, int rows = 1, int columns = 1, bool crop = false)
        {
            Senders = sources;
            Width = width;
            Height = height;
            Rows = rows;
            Columns = columns;
            Crop = crop;
        }

        /// <summary>
        /// Example: Width 640, Columns 3 gives 213, rounded down to a multiple of four as 212;
        /// Height 480, Rows 2 gives 240; the result is 212x240. Non-positive rows or columns give
        /// null.
        /// </summary>
        private OzResolution CalculateCellResolution()
        {
            if ((Columns <= 0) || (Rows <= 0))
            {
                return null;
            }

            int cell_width = (int)((double)Width / (double)Columns);
            cell_width = ((cell_width / 4) * 4); // Aligned to four
            int cell_height = (int)((double)Height / (double)Rows);

            return new OzResolution(cell_width, cell_height);
        }
    }
}
