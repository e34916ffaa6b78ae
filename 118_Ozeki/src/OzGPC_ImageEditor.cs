/*
 * Builds a browser image editor from a toolbar table and an SVG element held in the component's
 * model. The constructor records size, SVG, table and the SVG's ID in the model. It then creates
 * the toolbar controls, fills the table and appends an on-load script. Icon buttons call page
 * JavaScript on click. The two color pickers and the upload control raise server-side events whose
 * handlers send a JavaScript call back to the page. Dispose detaches those handlers under a lock.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ImageEditor_Model), "ImageEditor.html")]
    public class OzGPC_ImageEditor : OzGPC
    {
        /// <summary>
        /// These toolbar controls are all created by initButtons during construction; only the two
        /// color pickers and the upload control carry event subscriptions to this editor.
        /// </summary>
        OzGPC_Image saveButton;
        OzGPC_Image arrowButton;
        OzGPC_Image frameButton;
        OzGPC_Image textButton;
        OzGPC_Image circleButton;
        OzGPC_Image lineButton;
        OzGPC_ColorPicker fillColor;
        OzGPC_ColorPicker strokeColor;
        OzGPC_Image zoomInButton;
        OzGPC_Image zoomOutButton;
        OzGPC_Image deleteButton;
        OzGPC_FileUpload fileUploadButton;

        /// <summary>
        /// The default size is 640px by 480px, stored in the model as strings.
        /// </summary>
        public OzGPC_ImageEditor() : this("640px", "480px")
        {

        }

        /// <summary>
        /// Model.SvgID must be set before initButtons and initScript run, because the save button's
        /// click call and the load script embed that ID into their JavaScript text when they are
        /// built. Setting it later would leave them holding an unset ID.
        /// </summary>
        public OzGPC_ImageEditor(string width, string height)
        {
            var buttonsTable = new OzGPC_Table();
            var svg = new Ozeki.SVG.OzGPC_SVG();
            Model.Width = width;
            Model.Height = height;
            Model.SVG = svg;
            Model.EditTable = buttonsTable;
            Model.SvgID = svg.ID;

            //Create button objects
            initButtons();

            buttonsTable.AddRow();

            buttonsTable.AddItem(zoomInButton);
            buttonsTable.AddItem(zoomOutButton);
            buttonsTable.AddItem(arrowButton);
            buttonsTable.AddItem(frameButton);
            buttonsTable.AddItem(textButton);
            buttonsTable.AddItem(circleButton);
            buttonsTable.AddItem(lineButton);
            buttonsTable.AddItem(fillColor);
            buttonsTable.AddItem(strokeColor);
            fillColor.CSS.Box.Width = "20px";
            fillColor.CSS.Box.Height = "20px";
            fillColor.CSSUpdate();
            strokeColor.CSS.Box.Width = "20px";
            strokeColor.CSS.Box.Height = "20px";
            strokeColor.CSSUpdate();
            buttonsTable.AddItem(deleteButton);
            buttonsTable.AddItem(fileUploadButton);
            buttonsTable.AddItem(saveButton);

            initScript();
        }

        /// <summary>
        /// OnLoad is appended to, not replaced. The script finds the SVG element by ID, sizes the
        /// Snap paper to the element's rendered width and height, then enables zoom. The doubled
        /// braces in the interpolated string become single literal braces in the JavaScript.
        /// </summary>
        void initScript()
        {
            OnLoad +=
            $"var svgElement = $(\"#{Model.SvgID}\");\r\nvar s = Snap(\"#{Model.SvgID}\");\r\ns.attr({{ width: svgElement.width(), height: svgElement.height() }});\r\ns.enableZoom();\r\n";
        }

        /// <summary>
        /// Icon buttons get JavaScript function text as their click handler, with shape names
        /// passed as string literals such as 'Arrow'. The pickers and the upload control subscribe
        /// C# handlers instead, and Dispose detaches those.
        /// </summary>
        void initButtons()
        {
            saveButton = new OzGPC_Image("ImageEditor/Icons/SaveAs.png");
            saveButton.JS.Script.InitScript();
            saveButton.JS.Script.OnClick.Function = new OzJSFunction($@"SaveSVG('{Model.SvgID}')");

            arrowButton = new OzGPC_Image("ImageEditor/Icons/Arrow.png");
            arrowButton.JS.Script.InitScript();
            arrowButton.JS.Script.OnClick.Function = new OzJSFunction($@"CreateShape('Arrow')");

            frameButton = new OzGPC_Image("ImageEditor/Icons/Frame.png");
            frameButton.JS.Script.InitScript();
            frameButton.JS.Script.OnClick.Function = new OzJSFunction($@"CreateShape('Frame')");

            textButton = new OzGPC_Image("ImageEditor/Icons/GenericText.png");
            textButton.JS.Script.InitScript();
            textButton.JS.Script.OnClick.Function = new OzJSFunction($@"CreateShape('Text')");

            circleButton = new OzGPC_Image("ImageEditor/Icons/Circle.png");
            circleButton.JS.Script.InitScript();
            circleButton.JS.Script.OnClick.Function = new OzJSFunction($@"CreateShape('Circle')");

            lineButton = new OzGPC_Image("ImageEditor/Icons/Line.png");
            lineButton.JS.Script.InitScript();
            lineButton.JS.Script.OnClick.Function = new OzJSFunction($@"CreateShape('Line')");

            fillColor = new OzGPC_ColorPicker();
            fillColor.OnInputValueChanged += FillColor_OnInputValueChanged;

            strokeColor = new OzGPC_ColorPicker();
            strokeColor.OnInputValueChanged += StrokeColor_OnInputValueChanged;

            zoomInButton = new OzGPC_Image("ImageEditor/Icons/ZoomIn.png");
            zoomInButton.JS.Script.InitScript();
            zoomInButton.JS.Script.OnClick.Function = new OzJSFunction($@"ZoomIn()");

            zoomOutButton = new OzGPC_Image("ImageEditor/Icons/ZoomOut.png");
            zoomOutButton.JS.Script.InitScript();
            zoomOutButton.JS.Script.OnClick.Function = new OzJSFunction($@"ZoomOut()");

            deleteButton = new OzGPC_Image("ImageEditor/Icons/Delete.png");
            deleteButton.JS.Script.InitScript();
            deleteButton.JS.Script.OnClick.Function = new OzJSFunction($@"DeleteSelectedShapes()");

            fileUploadButton = new OzGPC_FileUpload("fileUpload", "Uploads");
            fileUploadButton.OnFileUploaded += FileUploadButton_OnFileUploaded;
        }

        /// <summary>
        /// The chosen color's ToString text goes between single quotes in a ChangeFillColor call
        /// that runs within the response to the picker's update.
        /// </summary>
        private void FillColor_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzColor> e)
        {
            e.Response.ExecuteInCurrentResponse($@"ChangeFillColor('{e.Item.ToString()}')");
        }
        private void StrokeColor_OnInputValueChanged(object sender, OzAjaxUpdateArgs_WithItemT<OzColor> e)
        {
            e.Response.ExecuteInCurrentResponse($@"ChangeStrokeColor('{e.Item.ToString()}')");
        }


        /// <summary>
        /// The uploaded path is URL-encoded before it goes between single quotes in LoadImage, and
        /// the call is sent through Socket rather than through a response object.
        /// </summary>
        private void FileUploadButton_OnFileUploaded(object sender, FileUploadEventArgs e)
        {
            var url = OzHttpUtility.UrlEncode(e.Path);
            Socket.Execute($@"LoadImage('{url}')");            
        }

        /// <summary>
        /// Casts base.Model with as, so this returns null if the base model is of any other type.
        /// </summary>
        OzGPC_ImageEditor_Model Model { get { return base.Model as OzGPC_ImageEditor_Model; } }

        #region OzGPC
        /// <summary>
        /// Lists the four script files this component adds to the page head.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>() { new OzHtmlHead_Script("imageEditor.js"), new OzHtmlHead_Script("saveSvgAsPng.js"), new OzHtmlHead_Script("FileSaver.js"), new OzHtmlHead_Script("canvas-toBlob.js") };
        }
        /// <summary>
        /// IsDisposed is checked again inside the SYNC lock, because another call may have disposed
        /// the editor while this one waited. Each handler is detached before its control is
        /// disposed, and the fields are nulled so that a repeated pass skips them.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (IsDisposed) return;

                if (fillColor != null)
                {
                    fillColor.OnInputValueChanged -= FillColor_OnInputValueChanged;
                    fillColor.Dispose();
                    fillColor = null;
                }
                if (strokeColor != null)
                {
                    strokeColor.OnInputValueChanged -= StrokeColor_OnInputValueChanged;
                    strokeColor.Dispose();
                    strokeColor = null;
                }
                if (fileUploadButton != null)
                {
                    fileUploadButton.OnFileUploaded -= FileUploadButton_OnFileUploaded;
                    fileUploadButton.Dispose();
                    fileUploadButton = null;
                }
                base.Dispose();
            }
        }
        #endregion



    }




    /// <summary>
    /// SvgID keeps a copy of the SVG component's ID, taken at construction and used in the
    /// generated JavaScript.
    /// </summary>
    public class OzGPC_ImageEditor_Model : OzGPC_Model
    {
        public string Width { get; set; }
        public string Height { get; set; }
        public OzGPC_Table EditTable { get; set; }
        public Ozeki.SVG.OzGPC_SVG SVG { get; set; }
        public string SvgID { get; set; }        
    }
}
