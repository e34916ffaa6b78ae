/*
 * Lets a browser user capture a photo with the device camera and saves it on the server as a PNG,
 * exposing the saved path as the input's value. The constructor lays out a hidden camera combo
 * box, a hidden preview, the live camera and a row of buttons. The snapshot handler saves the
 * image and sets AbsolutePath, whose setter swaps the camera for the preview. The Take button
 * switches between capturing and showing the camera again, tracked by _buttonTakesPhoto. The file
 * also declares the empty-photo validator and the photographed picture entity that edits its path
 * with this control.
 */
using Ozeki.CameraGUI;
using Ozeki.Libs.Newtonsoft.Json;
using Ozeki.Libs.Newtonsoft.Json.Linq;
using Ozeki.Middleware.Utils.JavaScript;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Special camera for the client side, so there is no manipulation of
    /// image capturing devices on the server side such as frame grabbers.
    /// Clients can take pictures and upload them to the server.
    /// Requires permission to access the camera.
    /// Without the prevalent camera (or web camera) on clients device
    /// the control just shows an empty black rectangle.
    /// Server side cameras, frame grabbers, are not considered as a normal
    /// workstation use case as of 2023-09-29  
    /// </summary>
    [OzA_NiceTypeName("Picture camera")]
    [OzA_SelectableInput(typeof(string))]
    public class OzGPC_ClientPhotographer : OzGPC_PictureFileInput, IOzInputCollection, IName
    {
        OzGPC_Camera _camera;
        OzGPC_Button _buttonTakePhoto;
        OzGPC_Button _buttonEnableCamera;
        /// <summary>
        /// Static, so every instance shares it. After any instance's Enable click sets it, cameras
        /// constructed later by any instance start with it set to true.
        /// </summary>
        static bool _allowCamera = false;
        protected OzGPC_ComboBox CameraCombo;

        /// <summary>
        /// Subdirectory of ZenbeNex.DataDir that receives snapshots. The constructor passes the
        /// combined path to ZenbeNex.CreateDirIfNe.
        /// </summary>
        public string SaveDir { get; private set; }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> c = base.HeadElements();
            c.Add(new OzHtmlHead_Script("adapter.js"));
            c.Add(new OzHtmlHead_Script("Camera.js"));
            c.Add(new OzHtmlHead_CSS("ClientPhotographer.css"));
            return c;
        }

        public override string AbsolutePath
        {
            get
            {
                return base.AbsolutePath;
            }
            set
            {
                base.AbsolutePath = value;
                // A non-null path means a picture exists, so the camera is hidden and the preview
                // is shown. _buttonTakesPhoto is also cleared, so the next Take click goes to the
                // branch that brings the camera back. A null path only updates the base value.
                if(value != null)
                {
                    _buttonTakesPhoto = false;
                    _camera.CSS.Box.Display = BoxDisplay.None;
                    _camera.RefreshStyle();
                    Preview.CSS.Box.Display = BoxDisplay.Block;
                    Preview.RefreshStyle();
                }
            }
        }

        // Initializes a new instance of the OzGPC_ClientPhotographer class.
        // saveDir: The directory where captured images will be saved on the server side.
        public OzGPC_ClientPhotographer() : this("Uploads") { }
        /// <summary>
        /// True while the Take button should capture a picture. False while the preview is showing
        /// and the button should restore the camera.
        /// </summary>
        private bool _buttonTakesPhoto = true;
        public OzGPC_ClientPhotographer(string saveDir = "Uploads")
        {
            AddClass("cameraDiv");
            ItemDistance = "5px";
            CSS.Box.Width = "380px";
            CSSUpdate();

            // The camera reads the shared flag's current value once, at construction.
            _camera = new OzGPC_Camera(_allowCamera);
            _camera.Video.AddClass("cameraVideo");
            _camera.OnSnapshot += Camera_OnSnapshotReceived;

            SaveDir = saveDir;
            ZenbeNex.CreateDirIfNe(Path.Combine(ZenbeNex.DataDir, SaveDir));
            Add(cameraComboBox());
            // Removing and re-adding Preview moves it after the combo box. FileNameBox is removed
            // and not added back, so the children end up in the order combo box, preview, camera,
            // buttons.
            Remove(Preview, false);
            Add(Preview);
            Remove(FileNameBox, false);
            Add(_camera);
            Add(cameraControlButtons());
            // The preview stays hidden until a path is set or a photo is taken.
            Preview.CSS.Box.Display = BoxDisplay.None;
            Preview.FileBox.CSS.Background.Background = "None";
            Preview.FileBox.CSS.Border.Border = "None";
            Preview.FileBox.CSSUpdate();
            Preview.CSSUpdate();
        }

        private OzGPC cameraComboBox()
        {
            CameraCombo = new OzGPC_ComboBox("Camera");
            // The combo box ID is derived from this control's ID as it is at construction time.
            CameraCombo.ID = ID + "_cameraCombo";
            CameraCombo.CSS.Box.MarginTop = "0px";
            CameraCombo.CSS.Box.MinWidth = "300px";
            CameraCombo.CSS.Box.Display = BoxDisplay.None;
            CameraCombo.CSSUpdate();
            CameraCombo.JS.Script.InitScript(OzScriptType.OnChange);
            // On change, the browser first runs OnCameraChanged with the event and then posts an
            // OnChange action for the combo box to the server.
            CameraCombo.JS.Script.OnChange.Function = new OzJSFunction("OnCameraChanged(event); clientAction(this.id, ca='OnChange');");
            CameraCombo.SetValue(OzClientCameraResolutions.Low);
            return CameraCombo;
        }

        private void Camera_OnSnapshotReceived(object sender, ImageChangedArgs e) // Handles the snapshot event and saves it.
        {
            // The name is built from month, day, 12-hour hour and minute, each two digits, plus
            // four random characters. For example, the 5th of March at 3:07 PM gives
            // "img-03050307-" followed by the random part and ".png". Because of the 12-hour
            // format, the morning and afternoon of the same minute produce the same timestamp
            // part.
            var filename = "img-" + DateTime.Now.ToString("MMddhhmm") + "-" + CyneTraStrings.RandomString(4) + ".png";
            var imgpath = Path.Combine(ZenbeNex.DataDir, SaveDir, filename);
            // The file is written before AbsolutePath is set. This way the preview and the change
            // notification both refer to a file that already exists.
            e.Image.Save(imgpath);
            AbsolutePath = imgpath;
            CallOnInputValueChanged(this, new OzAjaxUpdateArgs_WithItemT<string>(e, imgpath));
        }

        /// <summary>
        /// Only string values are used. A null or non-string value leaves the current path as it
        /// is.
        /// </summary>
        public override void SetValue(object value)
        {
            string s = value as string;
            if (s != null)
            {
                AbsolutePath = s;
            }
        }

        private OzGPC cameraControlButtons()
        {
            _buttonEnableCamera = new OzGPC_Button("Enable camera");
            _buttonEnableCamera.AddClass("cameraButton");
            _buttonEnableCamera.JS.OnClick += EnableCamera_OnClick;

            _buttonTakePhoto = new OzGPC_Button("Take photo");
            _buttonTakePhoto.CSS.Box.MarginLeft = "auto"; //BootStrap 4 don't understand column-gab set on parent: https://stackoverflow.com/questions/45298476/bootstrap-4-how-to-have-column-gaps-in-a-flexbox-grid-without-messing-up-the-m
            _buttonTakePhoto.CSSUpdate();
            _buttonTakePhoto.AddClass("cameraButton");
            _buttonTakePhoto.JS.OnClick += TakePhoto_OnClick;

            var buttonHolder = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
            buttonHolder.AddItems(_buttonEnableCamera, _buttonTakePhoto);
            return buttonHolder;
        }

        void EnableCamera_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _allowCamera = true;
            // Re-rendering the camera makes the browser run InitCamera with this camera's ID once
            // the video element loads.
            _camera.Video.OnLoad = "InitCamera('" + _camera.ID + "', true); ";
            _camera.Refresh();
            _buttonEnableCamera.Label = "Refresh camera";
            _buttonEnableCamera.Refresh();
        }

        void TakePhoto_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // The button alternates its role. One click hides the camera, shows the preview and
            // requests a snapshot. The next click shows the live camera again and restores the
            // "Take photo" label.
            if (_buttonTakesPhoto)
            {
                _camera.CSS.Box.Display = BoxDisplay.None;
                _camera.RefreshStyle();
                Preview.CSS.Box.Display = BoxDisplay.Block;
                Preview.RefreshStyle();
                Preview.FileBox.CSS.Background.Background = "None";
                Preview.FileBox.CSS.Border.Border = "None";
                Preview.FileBox.CSSUpdate();
                _buttonTakePhoto.Label = "Show camera";
                _buttonTakePhoto.Refresh();
                // The picture itself is saved and previewed by Camera_OnSnapshotReceived, which
                // the constructor attached to the camera's OnSnapshot event.
                _camera.TakeSnapshot(e);
                _buttonTakesPhoto = false;
            }
            else
            {
                _camera.CSS.Box.Display = BoxDisplay.Block;
                _camera.RefreshStyle();
                Preview.CSS.Box.Display = BoxDisplay.None;
                Preview.RefreshStyle();
                _buttonTakePhoto.Label = "Take photo";
                _buttonTakePhoto.Refresh();
                _buttonTakesPhoto = true;
            }
        }

        public override void Dispose()
        {
            // Checked once without the lock and again inside it, so concurrent Dispose calls
            // release the parts only once.
            if (IsDisposed) { return; }

            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_camera != null)
                {
                    // The handler is detached before the camera is disposed, so a snapshot can no
                    // longer reach this instance through it.
                    _camera.OnSnapshot -= Camera_OnSnapshotReceived;
                    _camera.Dispose();
                    _camera = null;
                }
                if (CameraCombo != null)
                {
                    CameraCombo.Dispose();
                    CameraCombo = null;
                }
                if (_buttonTakePhoto != null)
                {
                    if (_buttonTakePhoto.JS != null)
                    {
                        _buttonTakePhoto.JS.OnClick -= TakePhoto_OnClick;
                    }
                    _buttonTakePhoto.Dispose();
                    _buttonTakePhoto = null;
                }
                if (_buttonEnableCamera != null)
                {
                    if (_buttonEnableCamera.JS != null)
                    {
                        _buttonEnableCamera.JS.OnClick -= EnableCamera_OnClick;
                    }
                    _buttonEnableCamera.Dispose();
                    _buttonEnableCamera = null;
                }
                // The base control is disposed last and still inside the lock, after this class's
                // own parts are released.
                base.Dispose();
            }
        }

        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            // Ignores the request data and always succeeds. The value is the path already set by a
            // snapshot or by SetValue.
            to = AbsolutePath;
            return true;
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            SetValue(item);
        }

        /// <summary>
        /// Forwards obj, not the from dictionary, to SetValue, so only a string obj changes the
        /// path.
        /// </summary>
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
            SetValue(obj);
        }
    }

    /// <summary>
    /// Client The server expects an image from this value.
    /// The client has to take a picture or upload a picture.
    /// </summary>
    public class OzValidator_EmptyPhoto : OzValidator_NotEmpty
    {
        /// <summary>
        /// Only the user-facing texts are overridden here. The emptiness check itself comes from
        /// OzValidator_NotEmpty.
        /// </summary>
        public override string LongDescription
        {
            get
            {
                return "Please,take a photo.";
            }
        }
        public override string ShortDescription
        {
            get
            {
                return "No photo taken."; 
            }
        }
    }

    /// <summary>
    /// Usage of the local camera. Client have to take photo (and approve it)
    /// It is sent to the server as a method "MultiPart-Form/data".
    /// </summary>
    [OzA_NiceTypeName("Camera picture", ShortName = "Photographed")]
    [OzA_Icon("Camera_TypeIcon.svg", Mini16x16 = "OzPictureFile_PhotographedMini.png")]
    [OzA_Description("Use your camera to take a picture")]
    [DataContract(Name = "OzPictureFile_Photographed", Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "You may take a picture by enabling the camera and using the Take photo button.")]
    public class OzPictureFile_Photographed : OzPictureFile
    {
        protected const string TabPage_Photo = "Photo";


        /// <summary>
        /// The overridden property only forwards to the base. It exists to carry the attributes
        /// that make forms edit the path with the camera control, make lists show it as an image,
        /// and require a photo through OzValidator_EmptyPhoto.
        /// </summary>
        [OzA_Form("PictureFile", Label = "Picture file path", LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_ClientPhotographer), GroupBox = "Picture", TabPage = "General")]
        [OzA_List("Download", Type = typeof(OzGPC_Image))]
        [OzA_Validator(typeof(OzValidator_EmptyPhoto))]
        public override string AbsolutePath
        {
            get
            {
                return base.AbsolutePath;
            }
            set
            {
                base.AbsolutePath= value;
            }
        }

        /// <summary>
        /// This property's value is not read by the code here. Its form attribute places an
        /// OzGPC_CameraSettings control, with an empty label, in the Settings group box of the
        /// General tab.
        /// </summary>
        [OzA_Form("Settings", Label = "", Type = typeof(OzGPC_CameraSettings), TabPage = "General", GroupBox = "Settings")]
        public string SettingsDummy { get; set; }
    }
}
