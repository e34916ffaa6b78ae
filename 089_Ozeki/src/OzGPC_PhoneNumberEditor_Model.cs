/*
 * Holds the phone editor's flag image and text box and renders them, image first, inside one div
 * carrying the input's id, class, state, CSS and script attributes.
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzGPC_PhoneNumberEditor_Model : OzGPC_Input_Model
    {
        public OzGPC_Image PhoneImage { get; set; }

        public OzGPC_TextBox PhoneBox { get; set; }

        /// <summary>
        /// Visits the image first and stops as soon as base.IndexChildren returns true for it;
        /// otherwise it goes on to the text box.
        /// </summary>
        public override bool IndexChildren(Func<OzGPC, bool> function)
        {
            if (base.IndexChildren(PhoneImage, function))
            {
                return true;
            }

            return base.IndexChildren(PhoneBox, function);
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<div id=\"").Append(ID).Append("\"");
            Append(builder, Class);
            Append(builder, Enabled);
            Append(builder, Visibility);
            Append(builder, CSS);
            Append(builder, JS);
            builder.Append(">");

            Append(builder, PhoneImage, req);
            Append(builder, PhoneBox, req);

            builder.Append("</div>");

            return builder.ToString();
        }
    }
}
