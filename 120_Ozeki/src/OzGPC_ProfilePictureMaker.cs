/*
 * Picture input with two tabs. The camera tab holds a client photographer control. The upload tab
 * holds a profile picture upload and a button that restores the default preview image. A camera
 * capture raises the photographer's value change, which goes through SetValue into the uploader
 * and Value. Name and TryParse are delegated to the uploader, so the uploader holds the chosen
 * picture path. Dispose detaches the photographer handler before disposing both parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ozeki
{
    /// <summary>
    /// Picture input that takes the picture by camera capture or by file upload.
    /// </summary>
    [OzA_NiceTypeName("Picture upload")]
    [OzA_SelectableInput(typeof(string))]
    public class OzGPC_ProfilePictureMaker : OzGPC_TabControl, IInput<string>
    {
        OzGPC_ProfilePictureUpload _uploader;
        OzGPC_ClientPhotographer _photographer;

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnInputValueChanged;

        /// <summary>
        /// Routed to the uploader's file name box, even though initUploader takes that box out of
        /// the layout.
        /// </summary>
        public string Name
        {
            get => _uploader.FileNameBox.Name;
            set => _uploader.FileNameBox.Name = value;
        }  

        public string Value { get; set; }

        public OzGPC_ProfilePictureMaker()
        {
            InitGPC();
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            // Adds the camera stylesheet and script to the base tab control's head elements
            // instead of replacing them.
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("ClientPhotographer.css"));
            list.Add(new OzHtmlHead_Script("CameraSettings.js"));
            return list;
        }


        private void InitGPC()
        {
            var tabItem_camera = new OzGPC_TabItem("Camera");
            var list_camera = new OzGPC_List();
            tabItem_camera.Content = list_camera;
            tabItem_camera.CSS.Background.Background = "linear-gradient(to bottom, rgb(255,255,255) 0%, rgb(215, 218, 245) 100%)";
            tabItem_camera.CSSUpdate();
            AddTab(tabItem_camera);

            var tabItem_upload = new OzGPC_TabItem("Upload");
            var list_upload = new OzGPC_List();
            tabItem_upload.Content = list_upload;
            tabItem_upload.CSS.Background.Background = "linear-gradient(to bottom, rgb(255,255,255) 0%, rgb(215, 218, 245) 100%)";
            tabItem_upload.CSSUpdate();
            AddTab(tabItem_upload);

            //Camera settings  
            _photographer = new();
            list_camera.Add(_photographer);
            _photographer.OnInputValueChanged += Photographer_OnInputValueChanged;

            //Upload settings
            list_upload.Add(initUploader());
            list_upload.Add(initCancelImageButton());
        }

        private OzGPC initUploader()
        {
            // File Upload  
            _uploader = new OzGPC_ProfilePictureUpload();            
            // The file name box leaves the visible layout, and the drop area loses its background
            // and border, so only the preview image shows.
            _uploader.Remove(_uploader.FileNameBox);            
            _uploader.Preview.FileBox.CSS.Background.Background = "None";
            _uploader.Preview.FileBox.CSS.Border.Border = "None";
            _uploader.Preview.FileBox.CSSUpdate();
            initDefaultPreviewImage();
            _uploader.Preview.Image.CSS.Box.Margin = "10px 20px 10px 45px";
            _uploader.Preview.Image.CSSUpdate();

            return _uploader;
        }

        private void initDefaultPreviewImage()
        {
            // If the embedded placeholder is missing, the current preview source stays as it is.
            // Otherwise the decompressed bytes become a base64 PNG data URI, so the browser needs
            // no separate image request.
            if (!OzEmbeddedResourceManager.Instance.TryGetResource("Choose_DragAndDrop_CtrlPlusV.png", out OzEmbeddedResource resource))
                return;

            var imageData = resource.Decompress();

            _uploader.Preview.Image.Src =
                "data:image/png;base64, " + Convert.ToBase64String(imageData);
            _uploader.Preview.Refresh();

            
        }

        private OzGPC initCancelImageButton()
        {
            OzGPC removeimage = new OzGPC_Button("Remove image");
            removeimage.CSS.Box.Margin = "0 10px 10px 145px";
            removeimage.CSSUpdate();
            removeimage.AddClass("cameraButton");
            // The button's click script is set up before the server handler is attached.
            removeimage.JS.Script.InitScript(OzScriptType.OnClick);
            removeimage.JS.OnClick += resetpreviewImage;

            return removeimage;
        }   

        /// <summary>
        /// Only the preview image goes back to the placeholder; Value and the uploader's stored
        /// path are not changed here.
        /// </summary>
        private void resetpreviewImage(object sender, OzAjaxUpdateArgs e)
        {
            initDefaultPreviewImage();
        }

        private void Photographer_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            SetValue(e.Item);
        }

        /// <summary>
        /// The uploader gets the value as given, while Value becomes null when the value is not a
        /// string.
        /// </summary>
        public void SetValue(object value)
        {
            _uploader.SetValue(value);
            Value = value as string;
        }

        /// <summary>
        /// The uploader's stored path decides the parse result.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            return _uploader.TryParse(request, sender, from, out to);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                // The handler is detached before disposing, so a late capture cannot call SetValue
                // on a disposed uploader.
                if (_photographer != null)
                {
                    _photographer.OnInputValueChanged -= Photographer_OnInputValueChanged;
                    _photographer.Dispose();
                    _photographer = null;
                }
                if (_uploader != null)
                {
                    _uploader.Dispose();
                    _uploader = null;
                }

                base.Dispose();
            }
        }
    }
}
