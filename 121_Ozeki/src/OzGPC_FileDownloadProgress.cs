/*
 * A 64-pixel square download progress indicator rendered from the FileDownloadProgress.html
 * template. Its label, percentage and colour live in a model object that the template reads.
 * SetPercentage writes both the label text and the model value, then refreshes the component. The
 * Color property keeps the colour object and also stores its HTML string in the model.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_FileDownloadProgress_Model), "FileDownloadProgress.html")]
    public class OzGPC_FileDownloadProgress : OzGPC
    {
        private OzColor _color;

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> headElements = base.HeadElements();
            headElements.Add(new OzHtmlHead_CSS("FileDownloadProgress.css"));
            return headElements;
        }

        /// <summary>
        /// The "as" cast yields null if the base model is of another type, so the properties below
        /// would then throw.
        /// </summary>
        private OzGPC_FileDownloadProgress_Model Model
        {
            get
            {
                return base.Model as OzGPC_FileDownloadProgress_Model;
            }
        }
        public OzGPC_Label Label
        {
            get
            {
                return Model.Label;
            }
            set
            {
                Model.Label = value;
            }
        }
        protected int Percentage
        {
            get
            {
                return Model.Percentage;
            }
            set
            {
                Model.Percentage = value;
            }
        }
        /// <summary>
        /// Keeps the OzColor for the getter and passes the model the HTML form of the colour that
        /// the template uses.
        /// </summary>
        public OzColor Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                Model.Color = OzColorTranslator.ToHtml(_color);
            }
        }

        public OzGPC_FileDownloadProgress()
        {
            CSS.Box.Position = BoxPosition.Relative;
            CSS.Box.Width = "64px";
            CSS.Box.Height = "64px";
            CSSUpdate();
            // The label must be assigned before its class is set on the next line, because Label
            // reads back through the model.
            Label = new OzGPC_Label();
            Label.Class = "FileDownloadProgress_Label";
            Percentage = 0;
            Color = OzColor.FromArgbHexa("#6DBDD6");
        }

        /// <summary>
        /// For example, 42 sets the label to "42%" and the model to 42. The value is not clamped,
        /// so 150 shows as "150%".
        /// </summary>
        public void SetPercentage(int percentage)
        {
            if (Label != null)
            {
                Label.Text = percentage.ToString() + "%";
            }
            Percentage = percentage;
            Refresh();
        }

        /// <summary>
        /// Disposes the label and clears the model's reference to it before disposing the base
        /// component.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (Label != null)
                {
                    Label.Dispose();
                    Label = null;
                }
                base.Dispose();
            }
        }
    }

    /// <summary>
    /// Plain data holder that the HTML template binds to; Color holds an HTML colour string.
    /// </summary>
    public class OzGPC_FileDownloadProgress_Model : OzGPC_Model
    {
        public OzGPC_Label Label { get; set; }
        public int Percentage { get; set; }
        public string Color { get; set; }
    }
}
