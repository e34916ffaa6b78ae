/*
 * Model behind the file upload controls, holding the accept list, the "multiple" marker, the size
 * limit, the upload prefix and the upload button, and rendering them as HTML.
 */
using System.Text;


namespace Ozeki
{
    public class OzGPC_FileUploadBase_Model : OzGPC_Input_Model
    {
        public string Accept { get; set; }
        public string Multiple { get; set; }
        public int MaxSizeMB { get; set; }
        public string UploadPrefix { get; set; }
        public OzGPC_Button UploadButton { get; set; }

        /// <summary>
        /// Reports the upload button as this model's child, so it is indexed along with the
        /// control.
        /// </summary>
        public override bool IndexChildren(System.Func<OzGPC, bool> function)
        {
            return base.IndexChildren(UploadButton, function);
        }

        /// <summary>
        /// Renders an outer div with the control's ID, class, visibility and CSS, an inner flex
        /// row, and a file input whose id is the control ID plus "_input", the name the client
        /// scripts in the other controls use, followed by the upload button.
        /// </summary>
        public override string GetHTML(OzHttpRequestParams? req = null)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<div id='").Append(ID).Append("'");

            Append(builder, Class);
            Append(builder, Visibility);
            Append(builder, CSS);

            builder.Append(">");

            builder.Append("<div style='display: flex; flex-direction: row; align-items:center; width: 100%; height: 100%;'>");
            builder.Append("<input id='").Append(ID).Append("_input' type='file' name='").Append(Name).Append("'");
            builder.Append(" accept='").Append(Accept).Append("'");
            Append(builder, Multiple);
            Append(builder, Required);
            Append(builder, JS);
            Append(builder, CustomData);
            // MaxSizeMB is written as an unquoted max-size attribute and is 0 when never set.
            builder.Append("max-size=").Append(MaxSizeMB);
            builder.Append(" upload-prefix='").Append(UploadPrefix).Append("' uploader />");
            Append(builder, UploadButton, req);
            builder.Append("</div>");
            builder.Append("</div>");

            return builder.ToString();
        }
    }
}
